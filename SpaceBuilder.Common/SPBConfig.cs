using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// The site's main configuration, read once from Config/SpaceBuilder.config under the site
    /// root; the connection strings that its providers name come from
    /// Config/connectionStrings.config.
    /// </summary>
    public class SPBConfig
    {
        private const string ConfigFile = "Config/SpaceBuilder.config";
        private const string ConnectionStringsFile = "Config/connectionStrings.config";

        private static SPBConfig instance = null;
        private static readonly object lockObject = new object();

        private SPBConfig(XElement root)
        {
            XmlRootElement = root;

            XElement core = root.Element("core");
            EmoticonPath = GetString(core, "emoticonPath", "~/Emoticons/");
            ResourceSiteRootUrl = GetString(core, "resourceSiteRootUrl", string.Empty);
            ShortUrlDomain = GetString(core, "shortUrlDomain", string.Empty);
            EnableEmoticon = bool.Parse(GetString(core, "enableEmoticon", "false"));
            EnableAntiLeech = bool.Parse(GetString(core, "enableAntiLeech", "false"));

            Dictionary<string, string> connectionStrings = new Dictionary<string, string>();
            foreach (XElement add in XElement.Load(MapPath(ConnectionStringsFile)).Elements("add"))
                connectionStrings[(string)add.Attribute("name")] = (string)add.Attribute("connectionString");

            Providers = new Dictionary<string, Provider>();
            XElement providers = root.Element("providers");
            if (providers != null)
            {
                foreach (XElement add in providers.Elements("add"))
                {
                    Provider provider = new Provider();
                    provider.Type = (string)add.Attribute("type");
                    provider.DatabaseOwner = GetString(add, "databaseOwner", "dbo");
                    provider.ConnectionString = GetConnectionString(connectionStrings, (string)add.Attribute("connectionStringName"));
                    string readOnlyName = (string)add.Attribute("readOnlyConnectionStringName");
                    provider.ReadOnlyConnectionString = readOnlyName == null ? provider.ConnectionString : GetConnectionString(connectionStrings, readOnlyName);
                    Providers[(string)add.Attribute("name")] = provider;
                }
            }
        }

        public static SPBConfig Instance()
        {
            if (instance == null)
            {
                lock (lockObject)
                {
                    if (instance == null)
                        instance = new SPBConfig(XElement.Load(MapPath(ConfigFile)));
                }
            }
            return instance;
        }

        /// <summary>
        /// The configuration file's root element, for the sections that other classes read.
        /// </summary>
        public XElement XmlRootElement { get; private set; }

        /// <summary>
        /// The configured data providers by name.
        /// </summary>
        public Dictionary<string, Provider> Providers { get; private set; }

        /// <summary>
        /// The site-relative folder of the emoticons, such as "~/Emoticons/".
        /// </summary>
        public string EmoticonPath { get; private set; }

        /// <summary>
        /// The root URL of a separate site that serves resources; empty when the site serves them
        /// itself.
        /// </summary>
        public string ResourceSiteRootUrl { get; private set; }

        public bool EnableEmoticon { get; private set; }

        /// <summary>
        /// Whether files are served only to pages of the site itself.
        /// </summary>
        public bool EnableAntiLeech { get; private set; }

        /// <summary>
        /// The domain of short URLs with its scheme, such as "http://t.example.org"; empty when
        /// there is none.
        /// </summary>
        public string ShortUrlDomain { get; private set; }

        /// <summary>
        /// The physical path of a file under the site root: the application's folder under
        /// ASP.NET, the AppDomain's base folder elsewhere (tests, tools).
        /// </summary>
        internal static string MapPath(string siteRelativePath)
        {
            string root = HostingEnvironment.IsHosted ? HostingEnvironment.ApplicationPhysicalPath : AppDomain.CurrentDomain.BaseDirectory;
            string relative = siteRelativePath.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar);
            return Path.Combine(root, relative);
        }

        internal static string GetString(XElement element, string attributeName, string defaultValue)
        {
            if (element == null || element.Attribute(attributeName) == null)
                return defaultValue;
            return element.Attribute(attributeName).Value;
        }

        private static string GetConnectionString(Dictionary<string, string> connectionStrings, string name)
        {
            string connectionString;
            if (name == null || !connectionStrings.TryGetValue(name, out connectionString))
                throw new InvalidOperationException(string.Format("The connection string \"{0}\" is not in {1}.", name, ConnectionStringsFile));
            return connectionString;
        }
    }
}
