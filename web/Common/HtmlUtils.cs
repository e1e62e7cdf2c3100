using System.Text.RegularExpressions;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Text out of HTML.
    /// </summary>
    public static class HtmlUtils
    {
        private static readonly Regex tags = new Regex("<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// The HTML without its tags.
        /// </summary>
        public static string StripAllTags(string html)
        {
            return string.IsNullOrEmpty(html) ? string.Empty : tags.Replace(html, string.Empty);
        }

        /// <summary>
        /// The HTML's text, cut to maxLength characters with "..." when it is longer.
        /// </summary>
        public static string TrimHtml(string html, int maxLength)
        {
            return StringUtils.Trim(StripAllTags(html), maxLength, "...");
        }
    }
}
