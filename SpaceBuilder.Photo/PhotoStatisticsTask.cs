using System.Xml.Linq;
using SpaceBuilder.Tasks;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// Scheduled task: adds the photo and album views that the counters queued in the database to
    /// their hit counts. The configuration node is ignored.
    /// </summary>
    public class PhotoStatisticsTask : TaskBase
    {
        public override void ExecuteTask(XElement node)
        {
            PhotoDataProvider.Instance().ExecuteStatistics();
        }
    }
}
