/*
 * Describes the share application's search scheme to the search framework: which application it
 * serves, where its index lives, how that index is built, its search type code and the URL of its
 * search action. Index work is handed to the ShareSearchManager singleton, so the settings and the
 * manager share one index location.
 */
using System;
using SpaceBuilder.Common;
using SpaceBuilder.LuceneSearch;
using SpaceBuilder.Share;
using SpaceBuilder.Utility;
using SpaceBuilder.Framework;
using SpaceBuilder.Search;
using SpaceBuilder.Web;

namespace SpaceBuilder.LuceneSearch
{
    public class ShareSearchTypeSettings : SearchTypeSettingsBase
    {
        /// <summary>
        ///分享搜索方案编码
        /// </summary>
        public static readonly string CODE = "026101";

        public override int ApplicationID { get { return ApplicationIDs.Instance().Share(); } }

        public override string IndexFileDirectory
        {
            // Read from a static field on ShareSearchManager, so this directory always matches the
            // one the manager itself uses.
            get { return ShareSearchManager.shareIndexFileDirectory; }
        }

        public override void InitializeIndex(string indexPath)
        {
            // Building the index is left to the manager singleton, at the path the caller
            // supplies.
            ShareSearchManager.Instance().InitializeIndex(indexPath);
        }

        /// <summary>
        /// Never set, so IsSimulated always returns false.
        /// </summary>
        private bool isSimulated = false;

        public override bool IsSimulated
        {
            get { return isSimulated; }
        }



        public override string SearchTypeCode
        {
            get { return ShareSearchTypeSettings.CODE; }
        }

        public override string SearchAtionUrl
        {
            // Built from the Search action of the ChannelShare controller.
            get { return SPBUrlHelper.Action("Search", "ChannelShare"); }
        }


    }
}
