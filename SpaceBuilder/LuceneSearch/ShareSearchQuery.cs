/*
 * Carries the paging values and filter fields for a share search, with defaults of page 1, 20 per
 * page, an empty keyword and -1 IDs.
 */
using SpaceBuilder.Common;

namespace SpaceBuilder.LuceneSearch
{
    public class ShareSearchQuery
    {
        int pageIndex = 1;
        public int PageIndex
        {
            set { pageIndex = value; }
            // Values below 1 read back as 1, so a stored 0 or -5 yields page 1.
            get
            {
                if (pageIndex < 1)
                    return 1;
                return pageIndex;
            }
        }
        public int UserID = -1;
        public string KeyWord=string.Empty;
        public int PageSize = 20;
        public int SiteCategoryID = -1;
        public MediaTypes? MediaType = null;
        public int ApplicationID = -1;
    }
}
