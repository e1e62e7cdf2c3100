namespace SpaceBuilder.Common
{
    /// <summary>
    /// The guestbook store of the members' own guestbooks. Its one instance is built from the
    /// "UserGuestbookDataProvider" entry of SPBConfig's providers on first use of the type.
    /// </summary>
    public abstract class UserGuestbookDataProvider : GuestbookDataProvider
    {
        public static readonly string UserGuestbookDataProviderName = "UserGuestbookDataProvider";
        private static UserGuestbookDataProvider _defaultInstance = null;

        static UserGuestbookDataProvider()
        {
            CreateDefaultUserGuestbookDataProvider();
        }

        /// <summary>
        /// Null if the configured type is not a UserGuestbookDataProvider, because of the "as"
        /// cast.
        /// </summary>
        public static UserGuestbookDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultUserGuestbookDataProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider guestbookProvider = config.Providers[UserGuestbookDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(guestbookProvider) as UserGuestbookDataProvider;
        }
    }
}
