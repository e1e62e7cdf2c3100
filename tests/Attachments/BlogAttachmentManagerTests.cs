/*
 * Tests the attachment manager's behaviour through the blog's instance: creation with resizing and
 * quota, deletion by ID, item or owner, lookups kept to one application, listing order, temporary
 * attachments and moving them to an item. Each test uses its own member and item IDs, so one
 * test's records don't reach another's assertions. The helper creates 3000-byte text attachments,
 * and some tests insert rows straight into spb_Attachments to check that the manager also finds
 * records its cache never held.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Managers;
using Xunit;

namespace SpaceBuilder.Tests.Attachments
{
    /// <summary>
    /// AttachmentManager's own jobs, through the blog's attachment manager.
    /// </summary>
    public class BlogAttachmentManagerTests
    {
        private readonly BlogAttachmentManager manager = BlogAttachmentManager.Instance();

        /// <summary>
        /// 3000 bytes count as 2 KB of quota (3000 / 1024 rounded down), the step the later quota
        /// assertions add up.
        /// </summary>
        private Attachment Create(int userID, int associateID, int ownerID, string fileName)
        {
            MemoryStream text = Attachments.Text(3000);
            Attachment attachment = Attachments.New(userID, associateID, ownerID, fileName, "text/plain", text);
            manager.CreateAttachment(attachment, text);
            return attachment;
        }

        [Fact]
        public void AnImageWithinTheQuotaIsResizedToTheMaximumAndWatermarked()
        {
            Database.StoreUser(11001, "att-create");
            MemoryStream jpeg = Attachments.Jpeg(1200, 900);
            Attachment image = Attachments.New(11001, 11001, 1, "create.jpg", "image/jpeg", jpeg);
            manager.CreateAttachment(image, jpeg);

            // The manager is expected to close the upload stream it was given.
            Assert.False(jpeg.CanRead);
            Assert.True(image.AttachmentID > 0);
            using (Stream stored = Attachments.File(manager, image).OpenReadStream())
            using (Image picture = Image.FromStream(stored))
                Assert.Equal(new Size(800, 600), picture.Size);
            Assert.NotNull(Attachments.File(manager, image, image.GetOriginalFileName()));
            // ContentSize is read after CreateAttachment, so the quota is compared with whatever
            // size the attachment holds then.
            Assert.Equal(image.ContentSize / 1024, Attachments.QuotaUsed(11001));

            MemoryStream text = Attachments.Text(100);
            Attachment overQuota = Attachments.New(11001, 11001, 1, "over.txt", "text/plain", text);
            // Only the declared size is raised to 1000 KB while the stream holds 100 bytes; the
            // upload is expected to be refused with no ID, no new record and no quota change.
            overQuota.ContentSize = 1000 * 1024;
            manager.CreateAttachment(overQuota, text);
            Assert.Equal(0, overQuota.AttachmentID);
            Assert.Equal(new[] { image.AttachmentID }, manager.DataProvider.GetAttachmentsByAssociateID(11001));
            Assert.Equal(image.ContentSize / 1024, Attachments.QuotaUsed(11001));
        }

        [Fact]
        public void AnAttachmentDeletedByIDLeavesNeitherFileNorRecordAndGivesItsQuotaBack()
        {
            Database.StoreUser(11011, "att-delete");
            Attachment attachment = Create(11011, 11011, 1, "delete.txt");

            manager.DeleteAttachment(attachment.AttachmentID);

            Assert.Null(Attachments.File(manager, attachment));
            Assert.Null(manager.GetAttachment(attachment.AttachmentID, true));
            Assert.Null(manager.DataProvider.GetAttachment(attachment.AttachmentID));
            // The 2 KB taken by the 3000-byte upload is given back, leaving 0.
            Assert.Equal(0, Attachments.QuotaUsed(11011));
        }

        [Fact]
        public void AnItemsAttachmentsAreDeletedWithItsFolder()
        {
            Database.StoreUser(11021, "att-associate");
            Attachment first = Create(11021, 11021, 1, "first.txt");
            Attachment other = Create(11021, 11022, 1, "other.txt");

            manager.DeleteAttachmentsByAssociateID(11021);

            Assert.Empty(manager.GetAttachmentsByAssociateID(11021, true));
            Assert.Empty(manager.DataProvider.GetAttachmentsByAssociateID(11021));
            Assert.Null(Attachments.File(manager, first));
            Assert.NotNull(Attachments.File(manager, other));
            // Two uploads took 2 KB each; only the one under item 11021 is given back, so 2
            // remains.
            Assert.Equal(2, Attachments.QuotaUsed(11021));
        }

        [Fact]
        public void AnOwnersAttachmentsAreDeletedWithTheirItemsFolders()
        {
            Database.StoreUser(11031, "att-owner");
            // An attachment of 6 KB the cache has never held.
            Database.Execute("insert into spb_Attachments (ApplicationKey, UserID, AssociateID, OwnerID, FileName, ContentSize) values ('Blog', 11031, 11034, 11031, 'cold.txt', 6144)");
            // The raw insert goes around the manager, so the member's quota is set by hand to the
            // 6 KB that row would have cost.
            Database.Execute("update spb_Users set DatabaseQuotaUsed = 6 where UserID = 11031");
            Attachment first = Create(11031, 11031, 11031, "first.txt");
            Attachment second = Create(11031, 11032, 11031, "second.txt");
            // This one has owner 11039, so deleting owner 11031's attachments must keep it.
            Attachment other = Create(11031, 11033, 11039, "other.txt");

            manager.DeleteAttachmentsByOwnerID(11031);

            Assert.Null(manager.DataProvider.GetAttachment(first.AttachmentID));
            Assert.Null(manager.DataProvider.GetAttachment(second.AttachmentID));
            Assert.Null(manager.GetAttachment(first.AttachmentID, true));
            Assert.Empty(manager.GetAttachmentsByAssociateID(11032, true));
            Assert.Null(Attachments.File(manager, first));
            Assert.Null(Attachments.File(manager, second));
            Assert.NotNull(Attachments.File(manager, other));
            // 6 + 2 + 2 + 2 = 12 KB were in use; the uncached row and the two of owner 11031 give
            // back 10, leaving the 2 of the other owner's file.
            Assert.Equal(2, Attachments.QuotaUsed(11031));
        }

        [Fact]
        public void AnAttachmentIsGotOnlyFromItsOwnApplication()
        {
            Database.StoreUser(11041, "att-get");
            Attachment attachment = Create(11041, 11041, 1, "get.txt");

            Attachment got = manager.GetAttachment(attachment.AttachmentID, true);
            Assert.Equal(new object[] { "get.txt", 11041, 3000, "BlogAttachmentStorage" }, new object[] { got.FileName, got.AssociateID, got.ContentSize, got.StorageProviderName });
            // Asked through the forum's manager, the same ID gives null.
            Assert.Null(ForumAttachmentManager.Instance().GetAttachment(attachment.AttachmentID, true));
        }

        [Fact]
        public void AnItemsAttachmentsAreListedInTheOrderOfUpload()
        {
            Database.StoreUser(11051, "att-list");
            Attachment first = Create(11051, 11051, 1, "first.txt");
            Attachment second = Create(11051, 11051, 1, "second.txt");
            Create(11051, 11052, 1, "other.txt");

            // other.txt belongs to item 11052 and must not appear.
            Assert.Equal(new[] { first.AttachmentID, second.AttachmentID }, manager.GetAttachmentsByAssociateID(11051, true).Select(a => a.AttachmentID));
        }

        [Fact]
        public void AMembersTemporaryAttachmentsAreListedForAnyOwnerOrForOne()
        {
            Database.StoreUser(11061, "att-temp");
            Database.StoreUser(11062, "att-temp-other");
            MemoryStream[] texts = { Attachments.Text(10), Attachments.Text(10), Attachments.Text(10) };
            Attachment first = Attachments.New(11061, 0, 11061, "first.txt", "text/plain", texts[0]);
            Attachment second = Attachments.New(11061, 0, 11069, "second.txt", "text/plain", texts[1]);
            manager.CreateTemporaryAttachment(first, texts[0]);
            manager.CreateTemporaryAttachment(second, texts[1]);
            // Uploaded by member 11062, though under owner 11061, so lists of member 11061 leave
            // it out.
            manager.CreateTemporaryAttachment(Attachments.New(11062, 0, 11061, "other.txt", "text/plain", texts[2]), texts[2]);

            Assert.Equal(new[] { first.AttachmentID, second.AttachmentID }, manager.GetTemporaryAttachmentsOfUser(11061).Select(a => a.AttachmentID));
            // With owner 11069 given, only the second attachment qualifies.
            Assert.Equal(second.AttachmentID, manager.GetTemporaryAttachmentsOfUser(11061, 11069).Single().AttachmentID);
            Assert.NotNull(Attachments.File(manager, first));
        }

        [Fact]
        public void TemporaryAttachmentsJoinTheItemsEarlierOnesWithinTheQuota()
        {
            Database.StoreUser(20001, "att-toggle-quota");
            // An earlier attachment of item 20002 that the cache has never held.
            Database.Execute("insert into spb_Attachments (ApplicationKey, UserID, AssociateID, OwnerID, FileName, ContentSize) values ('Blog', 20001, 20002, 7, 'earlier.txt', 1024)");
            MemoryStream text = Attachments.Text(2048), big = Attachments.Text(100);
            Attachment kept = Attachments.New(20001, 0, 7, "kept.txt", "text/plain", text);
            Attachment overQuota = Attachments.New(20001, 0, 7, "over.txt", "text/plain", big);
            // Declared as 2000 KB so that moving it would exceed the quota; the toggle is expected
            // to leave it temporary (AssociateID 0) with its file kept, while the 2048-byte one
            // joins the item.
            overQuota.ContentSize = 2000 * 1024;
            manager.CreateTemporaryAttachment(kept, text);
            manager.CreateTemporaryAttachment(overQuota, big);

            // The arguments are item 20002, member 20001 and owner 7.
            manager.ToggleTemporaryAttachments(20002, 20001, 7);

            // earlier.txt, inserted first, comes ahead of kept.txt.
            Assert.Equal(new[] { "earlier.txt", "kept.txt" }, manager.GetAttachmentsByAssociateID(20002, true).Select(a => a.FileName));
            Assert.Equal(0, manager.DataProvider.GetAttachment(overQuota.AttachmentID).AssociateID);
            Assert.NotNull(Attachments.File(manager, overQuota));
        }
    }
}
