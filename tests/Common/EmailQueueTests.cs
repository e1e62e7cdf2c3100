/*
 * Checks the email queue in EmailDataProvider: the addresses, priority and HTML flag survive a
 * round trip. A failure holds back a message's next try, a second failure removes its row, and a
 * deleted message is no longer handed out.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class EmailQueueTests
    {
        /// <summary>
        /// Queues a message, then finds it among the due emails by its subject and returns the Guid
        /// key the queue gave it.
        /// </summary>
        private static Guid Enqueue(string subject)
        {
            MailMessage mail = new MailMessage("from5080@example.org", "to5080@example.org", subject, "<b>body</b>") { IsBodyHtml = true, Priority = MailPriority.High };
            mail.CC.Add("cc5080@example.org");
            EmailDataProvider.Instance().EnqueueEmail(mail);
            return EmailDataProvider.Instance().DequeueEmails().Single(e => e.Value != null && e.Value.Subject == subject).Key;
        }

        [Fact]
        public void QueuedEmailsAreDueUntilSentOrFailedTooOften()
        {
            EmailDataProvider queue = EmailDataProvider.Instance();
            Guid id = Enqueue("subject5080");
            MailMessage queued = queue.DequeueEmails()[id];
            Assert.Equal("to5080@example.org", queued.To.Single().Address);
            Assert.Equal("cc5080@example.org", queued.CC.Single().Address);
            Assert.Empty(queued.Bcc);
            Assert.Equal(MailPriority.High, queued.Priority);
            Assert.True(queued.IsBodyHtml);

            // After a failure the message is no longer due; the test then moves NextTryTime to now
            // to make it due again.
            queue.EmailFailure(new List<Guid> { id }, 10, 2);
            Assert.False(queue.DequeueEmails().ContainsKey(id));
            Database.Execute("update spb_EmailQueue set NextTryTime = now(3) where EmailID = @ID", new SqlParameter("@ID", id.ToString()));
            Assert.True(queue.DequeueEmails().ContainsKey(id));
            // After a second failure with the same arguments, the row is gone from the table
            // altogether.
            queue.EmailFailure(new List<Guid> { id }, 10, 2);
            Assert.Equal(0L, Convert.ToInt64(Database.Scalar("select count(*) from spb_EmailQueue where EmailID = @ID", new SqlParameter("@ID", id.ToString()))));

            Guid sent = Enqueue("subject5081");
            queue.DeleteEmailFromQueue(sent);
            Assert.False(queue.DequeueEmails().ContainsKey(sent));
        }
    }
}
