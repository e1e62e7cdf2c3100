using System.Xml.Linq;
using SpaceBuilder.Tasks;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// Scheduled task: recomputes each site share's member, comment and view counts, of all time,
    /// of today and of the last 7 days. The configuration node is ignored.
    /// </summary>
    public class ShareStatisticsTask : TaskBase
    {
        public override void ExecuteTask(XElement node)
        {
            ShareDataProvider.Instance().ExecuteStatistics();
        }
    }
}
