using System;
using System.Xml.Linq;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An application's settings, read from its &lt;application&gt; element in the site's
    /// configuration. Applications with settings of their own derive from it and read their
    /// attributes from the same element. A missing attribute keeps its default.
    /// </summary>
    [Serializable]
    public class ApplicationConfiguration
    {
        public ApplicationConfiguration(XElement xElement)
        {
            ApplicationElement = xElement;
            DatabasePrefix = SPBConfig.GetString(xElement, "databasePrefix", "spb");
            CacheablePageCount = int.Parse(SPBConfig.GetString(xElement, "cacheablePageCount", "5"));
            SecondaryMaxRecords = int.Parse(SPBConfig.GetString(xElement, "secondaryMaxRecords", "1000"));
            PrimaryMaxRecords = int.Parse(SPBConfig.GetString(xElement, "primaryMaxRecords", "5000"));
        }

        /// <summary>
        /// The application's element in the site's configuration, for the sections that the
        /// application's classes read (such as its eventExtensionModules).
        /// </summary>
        public XElement ApplicationElement { get; private set; }

        /// <summary>
        /// The prefix of the application's table names, such as "spb".
        /// </summary>
        public string DatabasePrefix { get; private set; }

        /// <summary>
        /// How many first pages of a list are read as one block and cached.
        /// </summary>
        public int CacheablePageCount { get; private set; }

        /// <summary>
        /// The most records that a main list of the application looks at.
        /// </summary>
        public int PrimaryMaxRecords { get; private set; }

        /// <summary>
        /// The most records that a list read past the cached pages looks at.
        /// </summary>
        public int SecondaryMaxRecords { get; private set; }
    }
}
