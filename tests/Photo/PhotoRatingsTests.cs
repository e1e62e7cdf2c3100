/*
 * Checks how ratings of a photo add up and which rating events earn points. PointsOf sums the
 * points recorded for a member and gives 0 when there are none.
 */
using SpaceBuilder.Common;
using SpaceBuilder.Photo;
using Xunit;

namespace SpaceBuilder.Tests.Photo
{
    public class PhotoRatingsTests
    {
        private static int PointsOf(int userID)
        {
            return System.Convert.ToInt32(Database.Scalar("select ifnull(sum(Points), 0) from spb_UserPointRecords where UserID = " + userID));
        }

        [Fact]
        public void RatingsAddUpAndEarnTheRaterPoints()
        {
            Database.StoreUser(8030, "owner8030");
            Database.StoreUser(8031, "rater8031");
            PhotoThread photo = Photos.Store(8030, "tree");
            Rating rating = new Rating { UserID = 8031, Author = "rater", ItemID = photo.ThreadID, Rate = 4 };

            // The rater rates 4 and then 5, and the owner rates 3. The expected RatingSum of 8 (5
            // + 3) and TotalRatings of 2 show that a second rating by the same member replaces the
            // first rather than adding to it.
            PhotoDataProvider.Instance().Rate(rating);
            rating.Rate = 5;
            PhotoDataProvider.Instance().Rate(rating);
            PhotoDataProvider.Instance().Rate(new Rating { UserID = 8030, Author = "owner", ItemID = photo.ThreadID, Rate = 3 });

            PhotoThread rated = PhotoDataProvider.Instance().GetPhoto(photo.ThreadID);
            Assert.Equal(8, rated.RatingSum);
            Assert.Equal(2, rated.TotalRatings);
            // The second argument caps the list: 1 gives a single rating, and 10 includes the
            // rater's latest rate of 5.
            Assert.Single(PhotoDataProvider.Instance().GetRatings(photo.ThreadID, 1));
            Assert.Contains(PhotoDataProvider.Instance().GetRatings(photo.ThreadID, 10), r => r.UserID == 8031 && r.Rate == 5);

            // Only the rating raised with the photo application ID should award a point, so after
            // both calls the rater has 1 point.
            ServiceEvents.Rate(rating, ApplicationIDs.Instance().Photo());
            ServiceEvents.Rate(rating, 1);
            Assert.Equal(1, PointsOf(8031));
            Assert.Equal("评价照片", Database.Scalar("select Description from spb_UserPointRecords where UserID = 8031"));
        }

        [Fact]
        public void ARecommendedPhotoEarnsItsAuthorPoints()
        {
            Database.StoreUser(8032, "author8032");
            RecommendedItem item = new RecommendedItem { CommendTypeID = 8032, ApplicationID = ApplicationIDs.Instance().Photo(), ItemID = 8032, ItemName = "tree",
                CommenderUserID = 8032, Commender = "editor", AuthorUserID = 8032, Author = "author8032", Deadline = System.DateTime.Now.AddDays(1) };
            RecommendedItems.CreateRecommendedItem(item);
            // Creating and then updating the recommendation should leave its author with 10
            // points, described with the item name.
            RecommendedItems.UpdateRecommendedItem(item);
            Assert.Equal(10, PointsOf(8032));
            Assert.Equal("照片被推荐：tree", Database.Scalar("select Description from spb_UserPointRecords where UserID = 8032"));
        }
    }
}
