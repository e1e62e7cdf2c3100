using System.Web.Mvc;
using System.Web.Routing;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// The micro-blog's routes, registered at the site's start: those that SiteUrlsExtensions
    /// names, the actions of the MicroBlog and MobileMicroBlog controllers, and the short links
    /// (six letters or digits at the root).
    /// </summary>
    public static class MicroBlogRoutes
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.MapRoute("MicroBlogDomain_Home", "MicroBlog", new { controller = "MicroBlog", action = "MicroBlogHome" });
            routes.MapRoute("MicroBlogDomain_MyHome", "MicroBlog/u/{UserDomainName}", new { controller = "MicroBlog", action = "MyMicroBlogHome" });
            routes.MapRoute("MicroBlogDomain_UserMicroBlogs", "MicroBlog/u/{UserDomainName}/MicroBlogs", new { controller = "MicroBlog", action = "ListMyMicroBlogThreads" });
            routes.MapRoute("MicroBlogDomain_ReferUserMicroBlogs", "MicroBlog/u/{UserDomainName}/AtMe", new { controller = "MicroBlog", action = "ListReferMeMicroBlogs" });
            routes.MapRoute("MicroBlogDomain_Actions", "{controller}/{action}", null, new { controller = "MicroBlog|MobileMicroBlog" });
            routes.MapRoute("MicroBlogDomain_ShortUrl", "{shortUrl}", new { controller = "MicroBlog", action = "RedirectUrl" }, new { shortUrl = "[0-9a-zA-Z]{6}" });
        }
    }
}
