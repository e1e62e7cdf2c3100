/*
 * Flushes this counter's queued photo-count increases to SavePhotoSectionCounterQueue. Section IDs
 * dequeued for recounting go to ExecPhotoSectionResetStatistics, and each call is skipped when its
 * input is empty. Returns the increase entries plus the recount IDs.
 */
using System.Collections.Generic;

using SpaceBuilder.Common;


namespace SpaceBuilder.Photo
{
    public class PhotoSectionCounter : Counter
    {
        public override int ExecQueue()
        {
            Dictionary<int, int> queueIncreaseSectionPhotoThreadCount = base.DequeueIncreaseCounts(IncreasableCountTypes.PhotoCount);
            if (queueIncreaseSectionPhotoThreadCount != null && queueIncreaseSectionPhotoThreadCount.Count > 0)
                PhotoDataProvider.Instance().SavePhotoSectionCounterQueue(queueIncreaseSectionPhotoThreadCount);

            List<int> sectionIDs = base.DequeueReCounts();
            if (sectionIDs != null && sectionIDs.Count > 0)
                PhotoDataProvider.Instance().ExecPhotoSectionResetStatistics(sectionIDs);

            return queueIncreaseSectionPhotoThreadCount.Count + sectionIDs.Count;
        }
    }
}
