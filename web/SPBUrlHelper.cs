using System.Web;
using System.Web.Routing;

namespace SpaceBuilder.Web
{
    /// <summary>
    /// URLs of the site's routes, for the current request.
    /// </summary>
    public static class SPBUrlHelper
    {
        /// <summary>
        /// The URL of a controller's action by the site's routes; null when no route makes one.
        /// </summary>
        public static string Action(string actionName, string controllerName)
        {
            RouteValueDictionary values = new RouteValueDictionary();
            values["controller"] = controllerName;
            values["action"] = actionName;

            RequestContext requestContext = new RequestContext(new HttpContextWrapper(HttpContext.Current), new RouteData());
            VirtualPathData path = RouteTable.Routes.GetVirtualPath(requestContext, values);
            return path == null ? null : path.VirtualPath;
        }
    }
}
