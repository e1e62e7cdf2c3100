using System.Web;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The values the site keeps in the browser for a user (a guest when user is null), in the
    /// cookie "SpaceBuilderUser" or "SpaceBuilderUser{UserID}".
    /// </summary>
    public class UserCookie
    {
        private readonly HttpCookie cookie;

        public UserCookie(User user, HttpContext context)
        {
            string name = user == null ? "SpaceBuilderUser" : "SpaceBuilderUser" + user.UserID;
            cookie = context == null ? null : context.Request.Cookies[name];
        }

        /// <summary>
        /// The value of that name, or null.
        /// </summary>
        public string this[string name]
        {
            get { return cookie == null ? null : cookie.Values[name]; }
        }
    }
}
