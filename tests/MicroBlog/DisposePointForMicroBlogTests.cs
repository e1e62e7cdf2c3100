/*
 * Fires the point events for a microblog post and a comment and reads the resulting point records.
 * Creating the post books 2 points to the post's owner (12041), updating it books nothing, and
 * deleting it takes the 2 back. The record text quotes the post's body with the <b> tags removed,
 * cut to its first 14 characters and followed by "...". A comment books 1 point to the commenter
 * and takes it back on deletion, and its record quotes the short comment in full. The post's
 * author (12040), who is not its owner, gets no records.
 */
using System;
using System.Data.SqlClient;
using SpaceBuilder.Common;
using SpaceBuilder.MicroBlog;
using Xunit;

namespace SpaceBuilder.Tests.MicroBlog
{
    public class DisposePointForMicroBlogTests
    {
        private static string PointRecords(int userID)
        {
            return Convert.ToString(Database.Scalar("select group_concat(concat(Points, ' ', Description) order by RecordID separator '|') from spb_UserPointRecords where UserID = @UserID",
                new SqlParameter("@UserID", userID)));
        }

        [Fact]
        public void PointsAreBookedAndTakenBackForPostsAndComments()
        {
            Database.StoreUser(12040, "mbAuthor");
            Database.StoreUser(12041, "mbOwner");
            Database.StoreUser(12042, "mbReader");
            // The thread is inserted directly so that its author and owner differ. The body's HTML
            // tag shows that markup is stripped from the quoted text.
            Database.Execute("insert into spb_MicroBlogThreads (ThreadID, UserID, OwnerUserID, Body, LinkBody, ForwardBody, UserDataBody) values (12040, 12040, 12041, @Body, '', '', '')",
                new SqlParameter("@Body", "<b>一条关于旅行的很长很长的微博内容</b>"));
            MicroBlogThread thread = MicroBlogThreads.GetThread(12040, true);
            MicroBlogComment comment = new MicroBlogComment() { UserID = 12042, ThreadID = 12040, Body = "说得好" };
            MicroBlogEventManager em = MicroBlogEventManager.Instance();

            em.ExecutePointChangeOfMicroBlogThreadEvents(thread, ObjectState.Create, UserPointDirection.Increase);
            em.ExecutePointChangeOfMicroBlogThreadEvents(thread, ObjectState.Update, UserPointDirection.Increase);
            em.ExecutePointChangeOfMicroBlogThreadEvents(thread, ObjectState.Delete, UserPointDirection.Decrease);
            em.ExecutePointChangeOfMicroBlogCommentEvents(comment, ObjectState.Create, UserPointDirection.Increase);
            em.ExecutePointChangeOfMicroBlogCommentEvents(comment, ObjectState.Delete, UserPointDirection.Decrease);

            // The creating record and the deleting record quote the same cut-down body.
            Assert.Equal("2 发布微博：一条关于旅行的很长很长的微博...|-2 删除微博：一条关于旅行的很长很长的微博...", PointRecords(12041));
            Assert.Equal("1 评论微博：一条关于旅行的很长很长的微博...|-1 删除微博评论：说得好", PointRecords(12042));
            Assert.Equal(string.Empty, PointRecords(12040));
        }
    }
}
