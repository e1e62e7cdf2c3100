using System.Xml.Linq;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The attachments of news items. Their records are the "News" application's rows of the
    /// attachment provider, their files lie in the storage "NewsAttachmentStorage"; the upload
    /// rules are the attachmentSettings element of Config/Applications/News.config.
    /// </summary>
    public class NewsAttachmentManager : AttachmentManager
    {
        private static readonly NewsAttachmentManager instance = new NewsAttachmentManager();
        private AttachmentSettings settings = null;

        private NewsAttachmentManager()
        {
        }

        public static NewsAttachmentManager Instance()
        {
            return instance;
        }

        public override AttachmentDataProvider DataProvider
        {
            get { return AttachmentDataProvider.Instance("News"); }
        }

        public override string StorageProviderName
        {
            get { return "NewsAttachmentStorage"; }
        }

        public override AttachmentSettings Settings
        {
            get
            {
                if (settings == null)
                {
                    XElement element = XElement.Load(WebUtils.GetPhysicalFilePath("~/Config/Applications/News.config", true)).Element("attachmentSettings");
                    settings = Serializer.ConvertToObject<NewsAttachmentSettings>(element) ?? new NewsAttachmentSettings();
                }
                return settings;
            }
        }

        public override string CacheKeyPrefix
        {
            get { return "NewsAttachment"; }
        }

        public override bool RequireDataBaseStorage
        {
            get { return true; }
        }
    }
}
