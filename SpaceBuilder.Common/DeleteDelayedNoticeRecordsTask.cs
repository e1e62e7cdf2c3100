/*
 * Scheduled task that asks NoticeDataProvider to delete delayed notice records; the XML node is
 * ignored.
 */
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    public class DeleteDelayedNoticeRecordsTask : SpaceBuilder.Tasks.TaskBase
    {
        public override void ExecuteTask(XElement node)
        {
            NoticeDataProvider.Instance().DeleteDelayedNoticeRecords();
        }
    }
}
