/*
 * Checks, for the blog, forum and news applications, that the site's attachment service, called
 * through a basic HTTP WCF client, moves a member's temporary attachment to an item. Each test
 * passes its application's manager and a call on its own client into one shared check. That check
 * stores the member and a 5000-byte temporary attachment, runs the call, and then reads back the
 * record, the files, the temporary list and the quota.
 */
using System;
using System.IO;
using System.ServiceModel;
using SpaceBuilder.Common;
using SpaceBuilder.Managers;
using Xunit;

namespace SpaceBuilder.Tests.Attachments
{
    /// <summary>
    /// The attachment services of the running site (SITE_URL, given by scripts/test.sh), called
    /// through their clients once an item is saved.
    /// </summary>
    public class AttachmentManageServiceTests
    {
        private static EndpointAddress Address(string application)
        {
            // SITE_URL is joined with no separator, so it has to end with a slash.
            return new EndpointAddress(Environment.GetEnvironmentVariable("SITE_URL") + "Services/" + application + "/AttachmentManage.svc");
        }

        /// <summary>
        /// Stores a temporary attachment of the member, lets toggle make it the item's and checks
        /// record, files and quota.
        /// </summary>
        private static void AssertTemporaryAttachmentBecomesTheItems(AttachmentManager manager, int userID, int itemID, Action toggle)
        {
            Database.StoreUser(userID, "att-toggle-" + userID);
            MemoryStream text = Attachments.Text(5000);
            Attachment attachment = Attachments.New(userID, 0, 7, "toggle.txt", "text/plain", text);
            manager.CreateTemporaryAttachment(attachment, text);
            // The temporary location is taken before the toggle so the check can look there
            // afterwards and expect no file.
            string temporaryPath = attachment.GetRelativePath();

            toggle();

            Attachment stored = manager.DataProvider.GetAttachment(attachment.AttachmentID);
            Assert.Equal(itemID, stored.AssociateID);
            Assert.NotNull(Attachments.File(manager, stored));
            Assert.Null(FileStorageProvider.Instance(manager.StorageProviderName).GetFile(temporaryPath, attachment.FileName));
            Assert.Empty(manager.DataProvider.GetTemporaryAttachmentIDsOfOwner(userID, 7));
            // 5000 bytes count as 4 kilobytes, 5000 / 1024 rounded down.
            Assert.Equal(4, Attachments.QuotaUsed(userID));
        }

        [Fact]
        public void ABlogPostTakesItsAuthorsTemporaryAttachments()
        {
            // The member and the item share one ID here, and owner 7 matches the owner of the
            // temporary attachment.
            AssertTemporaryAttachmentBecomesTheItems(BlogAttachmentManager.Instance(), 11101, 11101, () =>
                new SpaceBuilder.Blog.Advanced.WCF.AttachmentManageClient(new BasicHttpBinding(), Address("Blog")).ToggleTemporaryAttachmentsForBlog(11101, 11101, 7));
        }

        [Fact]
        public void AForumPostTakesItsAuthorsTemporaryAttachments()
        {
            AssertTemporaryAttachmentBecomesTheItems(ForumAttachmentManager.Instance(), 11111, 11111, () =>
                new SpaceBuilder.Forum.Advanced.WCF.AttachmentManageClient(new BasicHttpBinding(), Address("Forum")).ToggleTemporaryAttachmentsForForum(11111, 11111, 7));
        }

        [Fact]
        public void ANewsItemTakesItsAuthorsTemporaryAttachments()
        {
            AssertTemporaryAttachmentBecomesTheItems(NewsAttachmentManager.Instance(), 11121, 11121, () =>
                new SpaceBuilder.News.Advanced.WCF.AttachmentManageClient(new BasicHttpBinding(), Address("News")).ToggleTemporaryAttachmentsForNews(11121, 11121, 7));
        }
    }
}
