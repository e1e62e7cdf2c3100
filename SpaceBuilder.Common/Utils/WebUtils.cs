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
        /// The URL with the current request's scheme, host and port in front, such as
        /// "http://example.org/a/b" for "/a/b"; outside a request, the URL as it is.
        /// </summary>
        public static string FullPath(string url)
        {
            HttpContext context = HttpContext.Current;
            if (context == null)
                return url;
            return context.Request.Url.GetLeftPart(UriPartial.Authority) + ResolveUrl(url);
        }

        /// <summary>
        /// Answers the request with "404 Not Found" and ends it.
        /// </summary>
        public static void Return404(HttpContext context)
        {
            context.Response.Clear();
            context.Response.StatusCode = 404;
            context.Response.End();
        }

        /// <summary>
        /// Answers the request with "304 Not Modified" (the client's copy is current) and ends it.
        /// </summary>
        public static void Return304(HttpContext context)
        {
            context.Response.Clear();
            context.Response.StatusCode = 304;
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
