using System;
using System.Web;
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
        /// Reads the site's configuration and starts the scheduled tasks and counters it lists.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            SPBConfig.Instance();
            SpaceBuilder.MicroBlog.MicroBlogRoutes.RegisterRoutes(System.Web.Routing.RouteTable.Routes);
            Scheduler.Start();
        }

        protected void Application_End(object sender, EventArgs e)
        {
            Scheduler.Stop();
        }
    }
}
