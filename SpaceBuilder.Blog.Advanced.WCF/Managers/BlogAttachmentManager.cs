using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Managers
{
    /// <summary>
    /// The attachments of blog posts. Their records are the "Blog" application's rows of the
    /// attachment provider, their files lie in the storage "BlogAttachmentStorage"; the upload
    /// rules are the attachmentSettings element of Config/Applications/Blog.config.
    /// </summary>
    public class BlogAttachmentManager : AttachmentManager
    {
        private static readonly BlogAttachmentManager instance = new BlogAttachmentManager();
        private AttachmentSettings settings = null;

        private BlogAttachmentManager()
        {
        }

        public static BlogAttachmentManager Instance()
        {
            return instance;
        }

        public override AttachmentDataProvider DataProvider
        {
            get { return AttachmentDataProvider.Instance("Blog"); }
        }

        public override string StorageProviderName
        {
            get { return "BlogAttachmentStorage"; }
        }

        public override AttachmentSettings Settings
        {
            get
            {
                if (settings == null)
                {
                    XElement element = XElement.Load(WebUtils.GetPhysicalFilePath("~/Config/Applications/Blog.config", true)).Element("attachmentSettings");
                    settings = Serializer.ConvertToObject<BlogAttachmentSettings>(element) ?? new BlogAttachmentSettings();
                }
                return settings;
            }
        }

        public override string CacheKeyPrefix
        {
            get { return "BlogAttachment"; }
        }

        public override bool RequireDataBaseStorage
        {
            get { return true; }
        }
    }
}
