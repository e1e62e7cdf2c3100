/*
 * Calls the ShareEvents handlers directly and checks what they write: the formatted body of a user
 * share, a user's point records and their descriptions, and the activity rows for the sharer, a
 * commenter and the sharer's friends. PointsOf totals a user's point records.
 */
using System.Data.SqlClient;
using SpaceBuilder.Common;
using SpaceBuilder.Share;
using Xunit;

namespace SpaceBuilder.Tests.Share
{
    public class ShareModuleTests
    {
        private static int PointsOf(int userID)
        {
            // ifnull makes a user with no records total 0 instead of null.
            return System.Convert.ToInt32(Database.Scalar("select ifnull(sum(Points), 0) from spb_UserPointRecords where UserID = @ID", new SqlParameter("@ID", userID)));
        }

        [Fact]
        public void AShareBodyIsFormattedBeforeItIsSaved()
        {
            UserShareThread userShare = new UserShareThread { Body = "a <b>\nline" };

            ShareEvents.BeforeUserShareThreadChange(userShare, ObjectState.Create);

            // Angle brackets are HTML-encoded and the newline becomes a <br /> tag.
            Assert.Equal("a &lt;b&gt;<br />line", userShare.Body);
        }

        [Fact]
        public void PointsFollowSharesAndComments()
        {
            Database.StoreUser(9100, "s9points");
            ShareThread thread = Shares.CreateThread("s9-pt-1", 9100);
            UserShareThread userShare = Shares.CreateUserShare(thread, 9100);

            ShareEvents.AfterUserShareThreadChange(userShare, ObjectState.Create);
            // Creating a user share gives 1 point, and its record description carries the thread's
            // subject.
            Assert.Equal(1, PointsOf(9100));
            Assert.Equal("添加分享：Subject s9-pt-1", Database.Scalar("select Description from spb_UserPointRecords where UserID = 9100"));

            ShareEvents.AfterPointChangeOfShareThread(thread, ObjectState.Create, UserPointDirection.Increase);
            // The site share's own rule adds 2, making 3.
            Assert.Equal(3, PointsOf(9100));

            ShareEvents.AfterUserShareThreadChange(userShare, ObjectState.Delete);
            // Deleting the user share brings the total from 3 back to 0.
            Assert.Equal(0, PointsOf(9100));

            ShareComment comment = new ShareComment { ThreadID = thread.ThreadID, UserID = 9101, Body = "<p>nice</p>" };
            ShareEvents.AfterPointChangeOfShareComment(comment, ObjectState.Create, UserPointDirection.Increase);
            ShareEvents.AfterPointChangeOfShareComment(comment, ObjectState.Delete, UserPointDirection.Decrease);
            // The comment's create and delete cancel out, and the record of the deduction holds
            // the body with its tags removed.
            Assert.Equal(0, PointsOf(9101));
            Assert.Equal("删除分享评论：nice", Database.Scalar("select Description from spb_UserPointRecords where UserID = 9101 and Points < 0"));

            // An edited share changes no points; a deleted site share takes back its own rule's 2.
            Database.StoreUser(25000, "s25points");
            ShareThread edited = Shares.CreateThread("s25-pt-1", 25000);
            ShareEvents.AfterUserShareThreadChange(Shares.CreateUserShare(edited, 25000), ObjectState.Update);
            Assert.Equal(0, PointsOf(25000));
            ShareEvents.AfterPointChangeOfShareThread(edited, ObjectState.Delete, UserPointDirection.Decrease);
            Assert.Equal(-2, PointsOf(25000));
        }
    
        [Fact]
        public void ANewPrivateShareAndACommentOnItGoToTheMembersFeeds()
        {
            Database.StoreUser(9110, "s9sharer");
            Database.StoreUser(9111, "s9reader");
            UserShareThread userShare = Shares.CreateUserShare(Shares.CreateThread("s9-act-1", 9110, MediaTypes.Video), 9110, PrivacyStatuses.Privacy);

            ShareEvents.AfterUserShareThreadChange(userShare, ObjectState.Create);
            ShareComments.CreateComment(new ShareComment { ThreadID = userShare.ThreadID, UserThreadID = userShare.UserThreadID, OwnerUserID = 9110, UserID = 9111, Author = "s9reader", Body = "seen it" });

            // A private share's activity is stored with IsPublic 0 and a subject that links the
            // sharer's page and the user share.
            string subject = (string)Database.Scalar("select Subject from spb_UserActivities where LeadingActorUserID = 9110 and IsPublic = 0");
            Assert.StartsWith("<a href=\"/s9sharer\">s9sharer</a> 分享了视频：<a  href=\"/s9sharer/Share/ShowUserShareThread/", subject);
            Assert.EndsWith("\">Subject s9-act-1</a>", subject);
            // The comment by 9111 gives him an activity of his own, also not public, that names
            // the sharer.
            Assert.Equal(1L, Database.Scalar("select count(*) from spb_UserActivities where LeadingActorUserID = 9111 and IsPublic = 0 and Subject like '%评论了 %s9sharer%'"));
        }

        [Fact]
        public void ANewPublicShareGoesToTheSharersFriends()
        {
            Database.StoreUser(9112, "s9public");
            // StoreUser's result is used as the friend's user ID.
            Friends.CreateFriend(9112, Database.StoreUser(9113, "s9friend"));
            UserShareThread userShare = Shares.CreateUserShare(Shares.CreateThread("s9-act-2", 9112), 9112);

            ShareEvents.AfterUserShareThreadChange(userShare, ObjectState.Create);

            Assert.Equal(1L, Database.Scalar("select count(*) from spb_UserActivities where LeadingActorUserID = 9112 and IsPublic = 1"));
            // The public share yields one public activity and one inbox entry for the friend 9113.
            Assert.Equal(1L, Database.Scalar("select count(*) from spb_FriendActivityInbox i join spb_FriendActivities a on a.ActivityID = i.ActivityID where i.UserID = 9113 and a.LeadingActorUserID = 9112"));
        }
    }
}
