/*
 * Sends private messages between members and checks inbox and outbox listings, unread counts, read
 * flags, replies, deletes from each box, operation permission, and the purge of old threads. Send
 * builds a Common message from one member to another and returns it after SendMessage, whose
 * ThreadID the asserts use.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class PrivateMessagesTests
    {
        private static PrivateMessage Send(int from, int to, string subject)
        {
            PrivateMessage pm = new PrivateMessage { SenderUserID = from, Sender = "pm-" + from, ReceiverUserID = to, Receiver = "pm-" + to,
                Subject = subject, Body = subject + " body", MessageType = PrivateMessageType.Common };
            PrivateMessages.SendMessage(pm);
            return pm;
        }

        [Fact]
        public void MessagesAndRepliesReachTheOtherPartysInbox()
        {
            PrivateMessage pm = Send(6091, 6092, "hello");

            Assert.Equal(1, PrivateMessages.GetNoReadCount(6092));
            // The receiver's unread inbox holds the thread, with the body as its latest post.
            PrivateMessageInboxItem received = PrivateMessages.GetPrivateMessagesFromInbox(6092, null, ReadFlag.NoRead, 1).Records.Single();
            Assert.Equal(pm.ThreadID, received.ThreadID);
            Assert.Equal("hello body", received.MostRecentPostBody);
            Assert.Equal(pm.ThreadID, PrivateMessages.GetPrivateMessagesFromOutbox(6091, PrivateMessageType.Common, 1).Records.Single().ThreadID);
            // The sender's outbox filtered by System is empty.
            Assert.Empty(PrivateMessages.GetPrivateMessagesFromOutbox(6091, PrivateMessageType.System, 1).Records);

            PrivateMessages.SetReadFlag(6092, pm.ThreadID, true);
            Assert.Equal(0, PrivateMessages.GetNoReadCount(6092));

            // The sender has no unread messages before the reply.
            Assert.Equal(0, PrivateMessages.GetNoReadCount(6091));
            PrivateMessagePost reply = new PrivateMessagePost { ThreadID = pm.ThreadID, UserID = 6092, Subject = "re: hello", Body = "<b>hi</b> back" };
            // ReplyMessage takes the new post and the thread as read back.
            PrivateMessages.ReplyMessage(reply, PrivateMessages.GetPrivateMessage(pm.ThreadID));

            PrivateMessage stored = PrivateMessageProvider.Instance().GetPrivateMessage(pm.ThreadID);
            Assert.Equal(1, stored.ReplyCount);
            Assert.Equal(reply.PostID, stored.Replies.Single().PostID);
            Assert.Equal(reply.Body, stored.Replies[0].Body);
            // The reply becomes the thread's latest post in the sender's inbox and counts as one
            // unread for him.
            Assert.Equal(reply.PostID, PrivateMessages.GetPrivateMessagesFromInbox(6091, null, null, 1).Records.Single().MostRecentPostID);
            Assert.Equal(1, PrivateMessageProvider.Instance().GetNoReadCountOfPrivateMessage(6091));
            Assert.Equal(1, PrivateMessages.GetNoReadCount(6091));
            // The replier's outbox shows the reply as the latest post.
            Assert.Equal(reply.PostID, PrivateMessageProvider.Instance().GetPrivateMessagesFromOutbox(100, 10, 1, 6092, null).GetAll().Single().MostRecentPostID);
        }

        [Fact]
        public void BoxesLoseWhatTheirOwnerDeletesAndOldThreadsGo()
        {
            Database.StoreUser(6095, "pm-admin");
            Database.Execute("update spb_Users set IsContentAdministrator = 1 where UserID = 6095");
            PrivateMessage first = Send(6093, 6094, "one");
            PrivateMessage second = Send(6093, 6094, "two");
            PrivateMessage third = Send(6093, 6094, "three");

            // Deleting the unread third thread from the inbox lowers the count from 3 to 2.
            PrivateMessages.DeletePrivateMessageFromInbox(6094, third.ThreadID);
            Assert.Equal(2, PrivateMessages.GetNoReadCount(6094));
            PrivateMessages.SetReadFlag(6094, new List<int> { first.ThreadID, second.ThreadID }, true);
            Assert.Equal(0, PrivateMessages.GetNoReadCount(6094));
            // Each delete affects only its own box: the inbox keeps second, and the outbox keeps
            // third and first.
            PrivateMessages.DeletePrivateMessageFromInbox(6094, first.ThreadID);
            PrivateMessages.DeletePrivateMessageFromOutbox(6093, second.ThreadID);

            Assert.Equal(new[] { second.ThreadID }, PrivateMessageProvider.Instance().GetPrivateMessagesFromInbox(100, 10, 1, 6094, null, null).GetAll().Select(i => i.ThreadID));
            Assert.Equal(new[] { third.ThreadID, first.ThreadID }, PrivateMessageProvider.Instance().GetPrivateMessagesFromOutbox(100, 10, 1, 6093, null).GetAll().Select(i => i.ThreadID));
            // The receiver passes, the unrelated 6096 fails, and the content administrator passes.
            Assert.True(PrivateMessages.HasOperationPermission(first, new User { UserID = 6094 }));
            Assert.False(PrivateMessages.HasOperationPermission(first, new User { UserID = 6096 }));
            Assert.True(PrivateMessages.HasOperationPermission(first, Users.GetUser(6095, true)));

            // Backdating first by 40 days lets the 30-day purge remove it, while second stays.
            Database.Execute("update spb_PrivateMessages set PostDate = now() - interval 40 day where ThreadID = " + first.ThreadID);
            Assert.True(PrivateMessages.BatchDeletePrivateMessages(30) >= 1);
            Assert.Null(PrivateMessageProvider.Instance().GetPrivateMessage(first.ThreadID));
            Assert.NotNull(PrivateMessageProvider.Instance().GetPrivateMessage(second.ThreadID));
        }
    }
}
