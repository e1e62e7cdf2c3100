using System.Xml.Linq;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The attachments of forum posts. Their records are the "Forum" application's rows of the
    /// attachment provider, their files lie in the storage "ForumAttachmentStorage"; the upload
    /// rules are the attachmentSettings element of Config/Applications/Forum.config.
    /// </summary>
    public class ForumAttachmentManager : AttachmentManager
    {
        private static readonly ForumAttachmentManager instance = new ForumAttachmentManager();
        private AttachmentSettings settings = null;

        private ForumAttachmentManager()
        {
        }

        public static ForumAttachmentManager Instance()
        {
            return instance;
        }

        public override AttachmentDataProvider DataProvider
        {
            get { return AttachmentDataProvider.Instance("Forum"); }
        }

        public override string StorageProviderName
        {
            get { return "ForumAttachmentStorage"; }
        }

        public override AttachmentSettings Settings
        {
            get
            {
                if (settings == null)
                {
                    XElement element = XElement.Load(WebUtils.GetPhysicalFilePath("~/Config/Applications/Forum.config", true)).Element("attachmentSettings");
                    settings = Serializer.ConvertToObject<ForumAttachmentSettings>(element) ?? new ForumAttachmentSettings();
                }
                return settings;
            }
        }

        public override string CacheKeyPrefix
        {
            get { return "ForumAttachment"; }
        }

        public override bool RequireDataBaseStorage
        {
            get { return true; }
        }
    }
}
