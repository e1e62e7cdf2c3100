using System;
using System.Collections.Specialized;
using System.Web;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The site's URLs. The parts add theirs as extension methods.
    /// </summary>
    public class SiteUrls
    {
        private static readonly SiteUrls instance = new SiteUrls();

        private SiteUrls()
        {
        }

        public static SiteUrls Instance()
        {
            return instance;
        }

        /// <summary>
        /// The decoded parameters of the URL's query: "/a?ReturnUrl=%2Fb" gives ReturnUrl "/b".
        /// </summary>
        public static NameValueCollection ExtractQueryParams(string url)
        {
            int start = url.IndexOf('?');
            return HttpUtility.ParseQueryString(start < 0 ? string.Empty : url.Substring(start + 1));
        }
    }
}
