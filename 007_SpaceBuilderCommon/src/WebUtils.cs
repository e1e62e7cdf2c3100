using System;
using System.Web;
using SpaceBuilder.Common;

namespace SpaceBuilder.Utils
{
    /// <summary>
    /// Paths, URLs and the current request. Outside ASP.NET the site root is the AppDomain's base
    /// folder and the site's URL path is "/".
    /// </summary>
    public static class WebUtils
    {
        /// <summary>
        /// The physical path of a site-relative path such as "~/Emoticons/". A path that is not
        /// virtual is returned as it is.
        /// </summary>
        public static string GetPhysicalFilePath(string filePath, bool isVirtualPath)
        {
            if (!isVirtualPath)
                return filePath;
            return SPBConfig.MapPath(filePath);
        }

        /// <summary>
        /// The URL path of a site-relative URL: "~/a/b" gives "/a/b" for a site at "/", "/app/a/b"
        /// for one at "/app". Other URLs are returned as they are.
        /// </summary>
        public static string ResolveUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || !url.StartsWith("~"))
                return url;

            string applicationPath = HttpRuntime.AppDomainAppVirtualPath;
            if (string.IsNullOrEmpty(applicationPath))
                applicationPath = "/";
            if (!applicationPath.EndsWith("/"))
                applicationPath += "/";

            return applicationPath + url.Substring(1).TrimStart('/');
        }

        /// <summary>
        /// Ends the response with 404 Not Found.
        /// </summary>
        public static void Return404(HttpContext context)
        {
            ReturnStatus(context, 404, "Not Found");
        }

        /// <summary>
        /// Ends the response with 304 Not Modified: the client's copy is current.
        /// </summary>
        public static void Return304(HttpContext context)
        {
            ReturnStatus(context, 304, "Not Modified");
        }

        private static void ReturnStatus(HttpContext context, int statusCode, string description)
        {
            context.Response.Clear();
            context.Response.StatusCode = statusCode;
            context.Response.StatusDescription = description;
            context.Response.SuppressContent = true;
            context.Response.End();
        }

        /// <summary>
        /// The address of the client of the current request; empty outside a request.
        /// </summary>
        public static string IPAddress
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null)
                    return string.Empty;
                return context.Request.UserHostAddress ?? string.Empty;
            }
        }
    }
}
