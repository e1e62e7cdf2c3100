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
        private string databasePrefix = "spb";
        private int cacheablePageCount = 5;
        private int secondaryMaxRecords = 1000;
        private int primaryMaxRecords = 5000;

        public ApplicationConfiguration(XElement xElement)
        {
            ApplicationElement = xElement;
            if (xElement != null)
            {
                XAttribute attr = xElement.Attribute("databasePrefix");
                if (attr != null) databasePrefix = attr.Value;

                attr = xElement.Attribute("cacheablePageCount");
                if (attr != null) cacheablePageCount = int.Parse(attr.Value);

                attr = xElement.Attribute("secondaryMaxRecords");
                if (attr != null) secondaryMaxRecords = int.Parse(attr.Value);

                attr = xElement.Attribute("primaryMaxRecords");
                if (attr != null) primaryMaxRecords = int.Parse(attr.Value);
            }
        }

        /// <summary>
        /// The application's element in the site's configuration, for the sections that the
        /// application's classes read (such as its eventExtensionModules).
        /// </summary>
        public XElement ApplicationElement { get; private set; }

        /// <summary>
        /// The prefix of the application's table names, such as "spb".
        /// </summary>
        public string DatabasePrefix
        {
            get { return databasePrefix; }
        }

        /// <summary>
        /// How many first pages of a list are read as one block and cached.
        /// </summary>
        public int CacheablePageCount
        {
            get { return cacheablePageCount; }
        }

        /// <summary>
        /// The most records that a main list of the application looks at.
        /// </summary>
        public int PrimaryMaxRecords
        {
            get { return primaryMaxRecords; }
        }

        /// <summary>
        /// The most records that a list read past the cached pages looks at.
        /// </summary>
        public int SecondaryMaxRecords
        {
            get { return secondaryMaxRecords; }
        }
    }
}
