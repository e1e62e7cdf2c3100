using System.Security.Principal;
using System.Threading;
using System.Web.Routing;
using SpaceBuilder.Web;

namespace SpaceBuilder.Tests.MicroBlog
{
    /// <summary>
    /// What the site does at its start for its URLs (its routes), once per test run; and signing in.
    /// </summary>
    public static class MicroBlogSite
    {
        private static readonly object lockObject = new object();

        public static void Start()
        {
            lock (lockObject)
            {
                if (RouteTable.Routes["MicroBlogDomain_Home"] == null)
                    Global.RegisterRoutes(RouteTable.Routes);
            }
        }

        public static void SignIn(string userName)
        {
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(userName), new string[0]);
        }
    }
}
