using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using SpaceBuilder.Common;
using SpaceBuilder.Tasks;

namespace SpaceBuilder.Web
{
    /// <summary>
    /// The site's application class: ASP.NET starts it through Global.asax.
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// Reads the site's configuration, registers its routes and starts the scheduled tasks and
        /// counters it lists.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            SPBConfig.Instance();
            RegisterRoutes(RouteTable.Routes);
            Scheduler.Start();
        }

        /// <summary>
        /// The routes that the site's URL code names: the micro-blog's, the channel's photo search,
        /// and the controllers' actions.
        /// </summary>
        public static void RegisterRoutes(RouteCollection routes)
        {
            SpaceBuilder.MicroBlog.MicroBlogRoutes.RegisterRoutes(routes);
            routes.MapRoute("Channel_Photo_Search", "ChannelPhoto/Search", new { controller = "ChannelPhoto", action = "Search" });
            routes.MapRoute("Default", "{controller}/{action}");
        }

        protected void Application_End(object sender, EventArgs e)
        {
            Scheduler.Stop();
        }
    }
}
