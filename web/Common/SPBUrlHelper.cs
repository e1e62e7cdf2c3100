using System.IO;
using System.Web;
using System.Web.Routing;

namespace SpaceBuilder.Web
{
    /// <summary>
    /// URLs of the site's pages, made from its routes (RouteTable.Routes); empty when no route
    /// leads to the page.
    /// </summary>
    public static class SPBUrlHelper
    {
        public static string RouteUrl(string routeName)
        {
            return GetVirtualPath(routeName, new RouteValueDictionary());
        }

        public static string Action(string actionName, string controllerName, object routeValues)
        {
            RouteValueDictionary values = new RouteValueDictionary(routeValues);
            values["action"] = actionName;
            values["controller"] = controllerName;
            return GetVirtualPath(null, values);
        }

        private static string GetVirtualPath(string routeName, RouteValueDictionary values)
        {
            RouteCollection routes = RouteTable.Routes;
            if (routeName != null ? routes[routeName] == null : routes.Count == 0)
                return string.Empty;

            // Outside a request the URL is made for a request to the site's root.
            HttpContext context = HttpContext.Current ?? new HttpContext(new HttpRequest(string.Empty, "http://localhost/", string.Empty), new HttpResponse(TextWriter.Null));
            VirtualPathData data = routes.GetVirtualPath(new RequestContext(new HttpContextWrapper(context), new RouteData()), routeName, values);
            return data == null ? string.Empty : data.VirtualPath;
        }
    }
}
