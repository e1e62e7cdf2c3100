using System.Xml.Linq;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// A module of the micro-blog, listed in the eventExtensionModules of the micro-blog's
    /// application element; MicroBlogEventManager creates it and calls Init once.
    /// </summary>
    public interface IMicroBlogModule
    {
        /// <summary>
        /// Subscribes the module's handlers to the manager's events.
        /// </summary>
        void Init(MicroBlogEventManager em, XElement node);
    }
}
