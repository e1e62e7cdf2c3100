using System.Text.RegularExpressions;
using System.Web;

namespace SpaceBuilder.Utils
{
    /// <summary>
    /// Helpers for the HTML that users post.
    /// </summary>
    public static class HtmlUtils
    {
        private static readonly Regex tagRegex = new Regex("<[^>]*>", RegexOptions.Compiled);

        /// <summary>
        /// The text of the HTML without its tags, cut to charLimit characters and ended with
        /// "..." when it was longer.
        /// </summary>
        public static string TrimHtml(string rawHtml, int charLimit)
        {
            if (string.IsNullOrEmpty(rawHtml))
                return string.Empty;
            string text = HttpUtility.HtmlDecode(tagRegex.Replace(rawHtml, string.Empty));
            return text.Length <= charLimit ? text : text.Substring(0, charLimit) + "...";
        }
    }
}
