using System.Web;

namespace SpaceBuilder.Utils
{
    public static class HttpContextExtensions
    {
        /// <summary>
        /// Answers the request with "301 Moved Permanently" to the URL and ends it.
        /// </summary>
        public static void Redirect301(this HttpContext context, string url)
        {
            context.Response.RedirectPermanent(url, true);
        }
    }
}
