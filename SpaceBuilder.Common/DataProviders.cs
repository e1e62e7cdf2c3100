using System;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Creates the data providers that the configuration lists.
    /// </summary>
    public static class DataProviders
    {
        /// <summary>
        /// An instance of the provider's class, built with the constructor the Sql providers have:
        /// (databaseOwner, writableConnectionString, readOnlyConnectionString). A type that cannot
        /// be loaded throws.
        /// </summary>
        public static object CreateInstance(Provider provider)
        {
            Type type = Type.GetType(provider.Type, true);
            return Activator.CreateInstance(type, provider.DatabaseOwner, provider.ConnectionString, provider.ReadOnlyConnectionString);
        }
    }
}
