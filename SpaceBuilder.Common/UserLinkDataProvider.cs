/*
 * Supplies the shared UserLinkDataProvider. The static constructor runs once, finds the
 * "UserLinkDataProvider" entry in SPBConfig's providers and builds it through
 * DataProviders.CreateInstance. Instance() then returns that object, or null when the built object
 * is not a UserLinkDataProvider.
 */
using System.Data.SqlClient;


using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    public abstract class UserLinkDataProvider : LinkDataProvider
    {
        public static readonly string UserLinkDataProviderName = "UserLinkDataProvider";
        static UserLinkDataProvider _defaultInstance = null;

        static UserLinkDataProvider()
        {
            CreateDefaultProvider();
        }

        public static UserLinkDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider linkProvider = config.Providers[UserLinkDataProviderName];

            _defaultInstance = DataProviders.CreateInstance(linkProvider) as UserLinkDataProvider;
        }
    }
}
