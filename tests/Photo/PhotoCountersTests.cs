/*
 * Checks that queued hit increases and recounts reach the photo and album rows once the counter
 * queues are executed and the PhotoStatistics job runs.
 */
using SpaceBuilder.Common;
using SpaceBuilder.Photo;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    public class PhotoCountersTests
    {
        [Fact]
        public void CountedViewsAndRecountsReachThePhotoAndItsAlbum()
        {
            Database.StoreUser(8045, "views8045");
            PhotoSections.Create(new PhotoSection { OwnerUserID = 8045, SectionName = "views" });
            PhotoThread photo = Photos.Store(8045, "view");

            // ExecQueue is expected to return 1 for the two increases of one photo, which still
            // add 2 hits. For the album's increase plus its recount it is expected to return 2.
            Counter.IncreaseCount<PhotoCounter>(IncreasableCountTypes.PhotoCount, photo.ThreadID);
            Counter.IncreaseCount<PhotoCounter>(IncreasableCountTypes.PhotoCount, photo.ThreadID);
            Counter.IncreaseCount<PhotoSectionCounter>(IncreasableCountTypes.PhotoCount, 8045);
            // A wrong PhotoCount of 99 is written so the recount can be seen restoring the true
            // count of 1.
            Database.Execute("update spb_PhotoSections set PhotoCount = 99 where OwnerUserID = 8045");
            Counter.ReCount<PhotoSectionCounter>(8045);
            Assert.Equal(1, new PhotoCounter().ExecQueue());
            Assert.Equal(2, new PhotoSectionCounter().ExecQueue());

            ConfiguredJobs.Run("PhotoStatistics");
            Assert.Equal(2, PhotoDataProvider.Instance().GetPhoto(photo.ThreadID).HitTimes);
            PhotoSection section = PhotoDataProvider.Instance().GetSection(8045);
            Assert.Equal(1, section.HitTimes);
            Assert.Equal(1, section.PhotoCount);
        }
    }
}
