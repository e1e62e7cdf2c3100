using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SpaceBuilder.Common;

namespace SpaceBuilder.Tests.Attachments
{
    /// <summary>
    /// Uploads as a page would hand them to an attachment manager, and what the storage and the
    /// database hold afterwards.
    /// </summary>
    public static class Attachments
    {
        /// <summary>
        /// A JPEG of the size, speckled so that it keeps some kilobytes.
        /// </summary>
        public static MemoryStream Jpeg(int width, int height)
        {
            Random random = new Random(width * height);
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                for (int x = 0; x < width; x += 4)
                    for (int y = 0; y < height; y += 4)
                        bitmap.SetPixel(x, y, Color.FromArgb(random.Next(256), random.Next(256), random.Next(256)));
                MemoryStream stream = new MemoryStream();
                bitmap.Save(stream, ImageFormat.Jpeg);
                stream.Position = 0;
                return stream;
            }
        }

        public static MemoryStream Text(int length)
        {
            return new MemoryStream(new byte[length]);
        }

        public static Attachment New(int userID, int associateID, int ownerID, string fileName, string contentType, Stream content)
        {
            return new Attachment { UserID = userID, AssociateID = associateID, OwnerID = ownerID, FileName = fileName, ContentType = contentType, ContentSize = (int)content.Length };
        }

        /// <summary>
        /// The stored file of the attachment (or its copy of this name), or null.
        /// </summary>
        public static IFile File(AttachmentManager manager, Attachment attachment, string fileName = null)
        {
            return FileStorageProvider.Instance(manager.StorageProviderName).GetFile(attachment.GetRelativePath(), fileName ?? attachment.FileName);
        }

        public static int QuotaUsed(int userID)
        {
            return Convert.ToInt32(Database.Scalar("select DatabaseQuotaUsed from spb_Users where UserID = @ID", new SqlParameter("@ID", userID)));
        }
    }
}
