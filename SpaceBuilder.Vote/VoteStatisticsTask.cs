using System.Xml.Linq;
using SpaceBuilder.Tasks;

namespace SpaceBuilder.Vote
{
    /// <summary>
    /// Scheduled task: closes the votes past their end date and recounts the members' vote data
    /// and the sections. The configuration node is ignored.
    /// </summary>
    public class VoteStatisticsTask : TaskBase
    {
        public override void ExecuteTask(XElement node)
        {
            VoteDataProvider.Instance().ExecuteStatistics();
        }
    }
}
