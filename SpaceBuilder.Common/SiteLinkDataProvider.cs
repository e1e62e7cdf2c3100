/*
 * Provides the process-wide site link data provider: the static constructor looks up the
 * configured provider named SiteLinkDataProvider, creates it through DataProviders, and Instance
 * returns that single object, hiding the base Instance.
 */
using System;

namespace SpaceBuilder.Common
{
    // dataProvider target
    public abstract class SiteLinkDataProvider : LinkDataProvider
    {
        public static readonly String SiteLinkDataProviderName = "SiteLinkDataProvider"; //provider name, referenced from config file
        private static SiteLinkDataProvider _defaultInstance = null;

        static SiteLinkDataProvider()
        {
            CreateDefaultSiteLinkDataProvider();
        }

        public new static SiteLinkDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultSiteLinkDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();

            Provider linkProvider = config.Providers[SiteLinkDataProviderName];
            // The as cast yields null if the created object is not a SiteLinkDataProvider, and
            // Instance then returns null.
            _defaultInstance = DataProviders.CreateInstance(linkProvider) as SiteLinkDataProvider;
        }
    }
}
