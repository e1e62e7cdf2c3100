using System.Web;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Turns what users type into the form the site stores and shows.
    /// </summary>
    public static class Formatter
    {
        /// <summary>
        /// Plain text of several lines as stored HTML: the text HTML-encoded, and its line breaks
        /// made &lt;br /&gt; when convertLineBreaks is set.
        /// </summary>
        public static string FormatMultiLinePlainTextForStorage(string plainText, bool convertLineBreaks)
        {
            if (string.IsNullOrEmpty(plainText))
                return plainText;

            string html = HttpUtility.HtmlEncode(plainText);
            if (convertLineBreaks)
                html = html.Replace("\r\n", "<br />").Replace("\n", "<br />").Replace("\r", "<br />");
            return html;
        }

        /// <summary>
        /// Plain text of one line as stored HTML: its line breaks made spaces, HTML-encoded.
        /// </summary>
        public static string FormatSingleLinePlainTextForStorage(string plainText)
        {
            if (string.IsNullOrEmpty(plainText))
                return plainText;

            return HttpUtility.HtmlEncode(plainText.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' '));
        }
    }
}
