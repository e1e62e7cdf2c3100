namespace SpaceBuilder.Common
{
    /// <summary>
    /// Store of point records. One instance is built by the static constructor from the
    /// "PointDataProvider" entry in SPBConfig providers.
    /// </summary>
    public abstract class PointDataProvider
    {
        public static readonly string PointDataProviderName = "PointDataProvider";
        private static PointDataProvider _defaultInstance = null;

        static PointDataProvider()
        {
            CreateDefaultPointProvider();
        }

        public static PointDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultPointProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider pointProv = config.Providers[PointDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(pointProv) as PointDataProvider;
        }

        #region abstract methods
        public abstract void CreateSystemTradePointRecord(int tradePoints, string itemName, string description);

        /// <summary>
        /// Every points rule, by its item key.
        /// </summary>
        public abstract System.Collections.Generic.Dictionary<string, UserPointItemRole> GetUserPointItemRoles();
        public abstract void CreateUserPointRecord(UserPointRecord record);
        #endregion
    }
}
