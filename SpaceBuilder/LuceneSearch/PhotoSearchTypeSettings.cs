/*
 * Describes photo search as one search type: it reports a fixed code, the index directory and
 * application ID, and passes index initialization on to the shared PhotoSearchManager instance.
 */
using SpaceBuilder.Web;

namespace SpaceBuilder.LuceneSearch
{
    public class PhotoSearchTypeSettings : SearchTypeSettingsBase
    {
        public PhotoSearchTypeSettings() { }


        public static readonly string CODE = "011201";

        public override string SearchTypeCode
        {
            get { return PhotoSearchTypeSettings.CODE; }
        }

        public override string IndexFileDirectory
        {
            get
            {
                // Reads the directory from the shared instance, so every settings object reports
                // the same location.
                return PhotoSearchManager.Instance().IndexFileDirectory;
            }
        }

        /// <summary>
        /// Not assigned anywhere shown, so IsSimulated returns false.
        /// </summary>
        private bool isSimulated = false;

        /// <summary>
        /// isSimulated
        /// </summary>
        public override bool IsSimulated
        {
            get { return isSimulated; }
        }

        public override int ApplicationID
        {
            get { return SpaceBuilder.Photo.ApplicationIDsExtensions.Photo(SpaceBuilder.Common.ApplicationIDs.Instance()); }
        }

        public override void InitializeIndex(string indexPath)
        {
            PhotoSearchManager.Instance().InitializeIndex(indexPath);
        }

        /// <summary>
        /// 处理Action的Url
        /// </summary>
        public override string SearchAtionUrl
        {
            get
            {
                // URL produced from the "Channel_Photo_Search" route.
                return SPBUrlHelper.RouteUrl("Channel_Photo_Search");
            }
        }
    }
}
