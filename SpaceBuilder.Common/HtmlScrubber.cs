/*
 * Cleans posted HTML by regular expressions in a fixed order: comments, whole dangerous elements
 * with their content, leftover dangerous or form tags, then risky attributes inside each remaining
 * start tag. An optional later pass removes every tag, leaving text.
 */
using System.Text.RegularExpressions;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Cleans markup that users post.
    /// </summary>
    public static class HtmlScrubber
    {
        private static readonly Regex comments = new Regex(@"<!--.*?-->", RegexOptions.Singleline);
        /// <summary>
        /// The backreference \1 makes the closing tag match the opening name, so the lazy match
        /// runs from &lt;script&gt; to the next &lt;/script&gt; and not to some other closing tag.
        /// </summary>
        private static readonly Regex dangerousElements = new Regex(@"<(script|style|iframe|frameset|frame|object|embed|applet|xml)\b[^>]*>.*?</\1\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Runs after dangerousElements to drop stray or unclosed tags of those kinds and form
        /// controls; only the tag goes, and any text between such tags remains.
        /// </summary>
        private static readonly Regex dangerousTags = new Regex(@"</?(script|style|iframe|frameset|frame|object|embed|applet|xml|meta|link|base|form|input|button|textarea|select)\b[^>]*>", RegexOptions.IgnoreCase);
        private static readonly Regex startTags = new Regex(@"<[a-zA-Z][^>]*>");
        private static readonly Regex eventAttributes = new Regex(@"\s+on[a-zA-Z]+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]+)", RegexOptions.IgnoreCase);
        private static readonly Regex scriptUrls = new Regex(@"\b(href|src|action|background|dynsrc|lowsrc)\s*=\s*([""']?)\s*(javascript|vbscript|data)\s*:", RegexOptions.IgnoreCase);
        private static readonly Regex styleExpressions = new Regex(@"expression\s*\(", RegexOptions.IgnoreCase);
        private static readonly Regex allTags = new Regex(@"</?[a-zA-Z!][^>]*>");

        /// <summary>
        /// stripDangerousMarkup removes comments, scripts, styles, frames, embedded objects and
        /// forms with what they hold, event handler attributes, script URLs and style
        /// expressions. stripAllTags then leaves plain text.
        /// </summary>
        public static string Clean(string html, bool stripAllTags, bool stripDangerousMarkup)
        {
            if (string.IsNullOrEmpty(html))
                return html;

            if (stripDangerousMarkup)
            {
                html = comments.Replace(html, string.Empty);
                html = dangerousElements.Replace(html, string.Empty);
                html = dangerousTags.Replace(html, string.Empty);
                html = startTags.Replace(html, m => CleanTag(m.Value));
            }

            if (stripAllTags)
            {
                // Comments are removed again here because this pass can run without the
                // dangerous-markup pass.
                html = comments.Replace(html, string.Empty);
                html = allTags.Replace(html, string.Empty);
            }

            return html;
        }

        private static string CleanTag(string tag)
        {
            tag = eventAttributes.Replace(tag, string.Empty);
            // Keeps the attribute and its opening quote but drops the scheme: href="javascript:x"
            // becomes href="x".
            tag = scriptUrls.Replace(tag, "$1=$2");
            // Leaves a bare parenthesis, so style="width:expression(1)" becomes width:(1).
            tag = styleExpressions.Replace(tag, "(");
            return tag;
        }
    }
}
