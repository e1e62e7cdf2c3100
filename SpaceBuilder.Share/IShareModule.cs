using System.Xml.Linq;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// A module of the share application that ShareEventManager loads from the share
    /// configuration's &lt;eventExtensionModules&gt;; Init subscribes it to the manager's events.
    /// </summary>
    public interface IShareModule
    {
        void Init(ShareEventManager em, XElement xElement);
    }
}
