namespace SpaceBuilder.Common
{
    /// <summary>
    /// Keys of the kinds of favourites; a key names the favourites' table (spb_{key}Favorites).
    /// </summary>
    public class FavoriteItemKeys
    {
        private static readonly FavoriteItemKeys instance = new FavoriteItemKeys();

        private FavoriteItemKeys()
        {
        }

        public static FavoriteItemKeys Instance()
        {
            return instance;
        }

        public string Users()
        {
            return "Users";
        }
    }
}
