using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The applications' settings by application key, built once from the &lt;applications&gt;
    /// section of the site's configuration. Each &lt;application&gt; element is given to the
    /// constructor of the class its "type" attribute names (ApplicationConfiguration when it has
    /// none).
    /// </summary>
    public class ApplicationConfigurations
    {
        private static ApplicationConfigurations instance = null;
        private static readonly object lockObject = new object();

        private Dictionary<string, ApplicationConfiguration> configurations = new Dictionary<string, ApplicationConfiguration>();

        private ApplicationConfigurations()
        {
            XElement applications = SPBConfig.Instance().XmlRootElement.Element("applications");
            if (applications == null)
                return;

            foreach (XElement application in applications.Elements("application"))
            {
                string typeName = (string)application.Attribute("type");
                Type type = typeName == null ? typeof(ApplicationConfiguration) : Type.GetType(typeName, true);
                configurations[(string)application.Attribute("applicationKey")] = (ApplicationConfiguration)Activator.CreateInstance(type, application);
            }
        }

        public static ApplicationConfigurations Instance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new ApplicationConfigurations();
                }
            }
            return instance;
        }

        /// <summary>
        /// The settings of the application with this key, or null.
        /// </summary>
        public ApplicationConfiguration GetConfig(string applicationKey)
        {
            ApplicationConfiguration configuration;
            configurations.TryGetValue(applicationKey, out configuration);
            return configuration;
        }
    }
}
