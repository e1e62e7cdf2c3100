using System;
using System.Web;

namespace SpaceBuilder.Web
{
    /// <summary>
    /// The site's application class: ASP.NET starts it through Global.asax.
    /// </summary>
    public class Global : HttpApplication
    {
    }
}
