/*
 * Extension methods that pass the string straight to the matching HttpUtility call, so callers can
 * write value.UrlEncode(), value.UrlDecode() or value.HtmlEncode().
 */
using System.Web;

namespace SpaceBuilder.Utils
{
    /// <summary>
    /// Encodings of strings for URLs and HTML.
    /// </summary>
    public static class StringExtensions
    {
        public static string UrlEncode(this string value)
        {
            return HttpUtility.UrlEncode(value);
        }

        public static string UrlDecode(this string value)
        {
            return HttpUtility.UrlDecode(value);
        }

        public static string HtmlEncode(this string value)
        {
            return HttpUtility.HtmlEncode(value);
        }
    }
}
