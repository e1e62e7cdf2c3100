using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A module of the site's global events, listed in &lt;globalEventExtensionModules&gt; of the
    /// site's configuration.
    /// </summary>
    public interface IGlobalModule
    {
        /// <summary>
        /// Adds the module's handlers to the manager's events; node is the module's element.
        /// </summary>
        void Init(GlobalEventManager gem, XElement node);
    }
}
