/*
 * Builds photo fixtures for the photo tests: Store fills a PhotoThread with defaults for author,
 * body and auditing status and writes it, and Jpeg draws a plain one-colour picture that can be
 * handed to Store or to the site.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SpaceBuilder.Common;
using SpaceBuilder.Photo;

namespace SpaceBuilder.Tests.Photo
{
    /// <summary>
    /// Photos stored as the site stores an upload: the row through PhotoDataProvider, the picture
    /// through PhotoAttachmentManager.
    /// </summary>
    public static class Photos
    {
        public static PhotoThread Store(int ownerUserID, string subject, string body = "body",
            AuditingStatuses auditingStatus = AuditingStatuses.UnAudited_PublicAccessible, byte[] picture = null, string author = null)
        {
            PhotoThread photo = new PhotoThread();
            photo.OwnerUserID = ownerUserID;
            photo.Author = author ?? "author" + ownerUserID;
            photo.Subject = subject;
            photo.BodyForDataTransmission = body;
            photo.AuditingStatus = auditingStatus;
            // Each photo gets a fresh random file name under the photo storage provider, so stored
            // files from different calls do not share a name.
            photo.Attachment = new Attachment(PhotoAttachmentManager.Instance().StorageProviderName, System.Guid.NewGuid().ToString("N") + ".jpg");
            photo.Attachment.ContentType = "image/jpeg";
            // Without a picture only the row is written, and its attachment names a file that was
            // never stored.
            if (picture != null)
            {
                photo.Attachment.ContentSize = picture.Length;
                photo.Attachment.AssociateID = ownerUserID;
                photo.Attachment.UserID = ownerUserID;
                PhotoAttachmentManager.Instance().CreateAttachment(photo.Attachment, new MemoryStream(picture));
            }
            PhotoDataProvider.Instance().CreatePhoto(photo);
            return photo;
        }

        /// <summary>
        /// A JPEG picture of the size.
        /// </summary>
        public static byte[] Jpeg(int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            using (MemoryStream stream = new MemoryStream())
            {
                // The Graphics is disposed before Save so the fill is finished when the bitmap is
                // encoded.
                using (Graphics graphics = Graphics.FromImage(bitmap))
                    graphics.Clear(Color.SteelBlue);
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
