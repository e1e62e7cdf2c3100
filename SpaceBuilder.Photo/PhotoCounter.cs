/*
 * Flushes queued photo and photo-comment count increases. SavePhotoCounterQueue is called once,
 * with the comment map first, when either map has entries. The return value is the number of
 * entries dequeued.
 */
using System.Collections.Generic;

using SpaceBuilder.Common;



namespace SpaceBuilder.Photo
{
    public class PhotoCounter : Counter
    {
        public override int ExecQueue()
        {
            Dictionary<int, int> queueIncreasePhotoCount = base.DequeueIncreaseCounts(IncreasableCountTypes.PhotoCount);
            Dictionary<int, int> queueIncreasePhotoCommentCount = base.DequeueIncreaseCounts(IncreasableCountTypes.PhotoCommentCount);

            if ((queueIncreasePhotoCount != null && queueIncreasePhotoCount.Count > 0) || (queueIncreasePhotoCommentCount != null && queueIncreasePhotoCommentCount.Count > 0))
                PhotoDataProvider.Instance().SavePhotoCounterQueue(queueIncreasePhotoCommentCount, queueIncreasePhotoCount);

            return queueIncreasePhotoCount.Count + queueIncreasePhotoCommentCount.Count;
        }
    }
}
