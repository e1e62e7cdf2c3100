using System.Web;
using SpaceBuilder.Common;

namespace SpaceBuilder.Utils
{
    /// <summary>
    /// HTML helpers.
    /// </summary>
    public static class HtmlUtils
    {
        /// <summary>
        /// The HTML without its tags.
        /// </summary>
        public static string StripAllTags(string html)
        {
            return string.IsNullOrEmpty(html) ? string.Empty : HtmlScrubber.Clean(html, true, false);
        }

        /// <summary>
        /// The text of html without its tags, cut to maxLength characters ("..." ends a cut text).
        /// </summary>
        public static string TrimHtml(string html, int maxLength)
        {
            return StringUtils.Trim(HttpUtility.HtmlDecode(StripAllTags(html)).Trim(), maxLength, "...");
        }
    }
}
