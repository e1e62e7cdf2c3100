using System;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The settings of the members' own spaces: the "User" application's element in the site's
    /// configuration.
    /// </summary>
    [Serializable]
    public class UserDomainConfiguration : ApplicationConfiguration
    {
        public UserDomainConfiguration(XElement xElement)
            : base(xElement)
        {
        }

        public static UserDomainConfiguration Instance()
        {
            return ApplicationConfigurations.Instance().GetConfig("User") as UserDomainConfiguration;
        }
    }
}
