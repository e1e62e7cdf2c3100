using System.IO;
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// The photos of posts. Their records are the "MicroBlog" application's rows of the attachment
    /// provider, their files lie in the storage "MicroBlogAttachmentStorage"; a photo's
    /// thumbnail is the copy "{name}-thumbnail{extension}" beside it.
    /// </summary>
    public class MicroBlogAttachmentManager : AttachmentManager
    {
        private static readonly MicroBlogAttachmentManager instance = new MicroBlogAttachmentManager();
        private AttachmentSettings settings = null;

        private MicroBlogAttachmentManager()
        {
        }

        public static MicroBlogAttachmentManager Instance()
        {
            return instance;
        }

        public override AttachmentDataProvider DataProvider
        {
            get { return AttachmentDataProvider.Instance("MicroBlog"); }
        }

        public override string StorageProviderName
        {
            get { return "MicroBlogAttachmentStorage"; }
        }

        public override AttachmentSettings Settings
        {
            get
            {
                if (settings == null)
                {
                    XElement element = ApplicationConfigurations.Instance().GetConfig("MicroBlog").ApplicationElement.Element("attachmentSettings");
                    settings = Serializer.ConvertToObject<MicroBlogAttachmentSettings>(element) ?? new MicroBlogAttachmentSettings();
                }
                return settings;
            }
        }

        public override string CacheKeyPrefix
        {
            get { return "MicroBlogAttachment"; }
        }

        public override bool RequireDataBaseStorage
        {
            get { return true; }
        }

        /// <summary>
        /// The URL of the photo, or of its thumbnail, where it lies in the storage.
        /// </summary>
        public string GetDirectlyUrl(Attachment attachment, MicroBlogPhotoTypes photoType)
        {
            string fileName = attachment.FileName;
            if (photoType == MicroBlogPhotoTypes.Thumbnail)
                fileName = Path.GetFileNameWithoutExtension(fileName) + "-thumbnail" + Path.GetExtension(fileName);
            return FileStorageProvider.Instance(StorageProviderName).GetDirectlyUrl(attachment.GetRelativePath(), fileName);
        }
    }
}
