using System;
using System.Globalization;
using System.Web;

namespace SpaceBuilder.Common.Handlers
{
    /// <summary>
    /// Base of the handlers that send stored files: the response headers of a file and the
    /// If-Modified-Since check.
    /// </summary>
    public abstract class DownloadFileHandlerBase : IHttpHandler
    {
        /// <summary>
        /// How many bytes are read and sent at a time.
        /// </summary>
        protected const int BufferLength = 64 * 1024;

        public virtual bool IsReusable
        {
            get { return true; }
        }

        public abstract void ProcessRequest(HttpContext context);

        /// <summary>
        /// Whether the client's copy (If-Modified-Since) is as new as the file, to the second.
        /// </summary>
        protected bool IsCacheOK(HttpContext context, DateTime lastModifiedUtc)
        {
            string header = context.Request.Headers["If-Modified-Since"];
            DateTime since;
            if (string.IsNullOrEmpty(header) || !DateTime.TryParse(header, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since))
                return false;
            return lastModifiedUtc.AddTicks(-(lastModifiedUtc.Ticks % TimeSpan.TicksPerSecond)) <= since;
        }

        /// <summary>
        /// The content type, the file name to show it under, and Last-Modified for public caches.
        /// </summary>
        protected void SetResponsesDetails(HttpContext context, string contentType, string fileName, DateTime lastModifiedUtc)
        {
            context.Response.ContentType = contentType;
            context.Response.AddHeader("Content-Disposition", "inline; filename=" + HttpUtility.UrlPathEncode(fileName));
            context.Response.Cache.SetCacheability(HttpCacheability.Public);
            context.Response.Cache.SetLastModified(lastModifiedUtc.ToLocalTime());
        }
    }
}
