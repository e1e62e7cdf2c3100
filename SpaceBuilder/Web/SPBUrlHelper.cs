using System.IO;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace SpaceBuilder.Web
{
    /// <summary>
    /// URLs from the site's routes (RouteTable.Routes), for code outside the views. Outside a
    /// request (scheduled tasks, tests) the URLs are built as for a request of the site's root.
    /// </summary>
    public static class SPBUrlHelper
    {
        public static string RouteUrl(string routeName)
        {
            return RouteUrl(routeName, null);
        }

        /// <summary>
        /// The URL of the named route with the values; null when the route does not take them.
        /// </summary>
        public static string RouteUrl(string routeName, object routeValues)
        {
            return GetUrlHelper().RouteUrl(routeName, routeValues);
        }

        /// <summary>
        /// The URL of the controller's action with the values, by the first route that takes them.
        /// </summary>
        public static string Action(string actionName, string controllerName, object routeValues)
        {
            return GetUrlHelper().Action(actionName, controllerName, routeValues);
        }

        /// <summary>
        /// The URL of the controller's action, by the first route that takes it.
        /// </summary>
        public static string Action(string actionName, string controllerName)
        {
            return Action(actionName, controllerName, null);
        }

        private static UrlHelper GetUrlHelper()
        {
            HttpContext context = HttpContext.Current ?? new HttpContext(new HttpRequest(string.Empty, "http://localhost/", string.Empty), new HttpResponse(TextWriter.Null));
            return new UrlHelper(new RequestContext(new HttpContextWrapper(context), new RouteData()), RouteTable.Routes);
        }
    }
}
