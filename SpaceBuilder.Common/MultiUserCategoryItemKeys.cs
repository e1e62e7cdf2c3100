namespace SpaceBuilder.Common
{
    /// <summary>
    /// Keys of the kinds of categories that group a user's items; a key names the categories' tables.
    /// </summary>
    public class MultiUserCategoryItemKeys
    {
        private static readonly MultiUserCategoryItemKeys instance = new MultiUserCategoryItemKeys();

        private MultiUserCategoryItemKeys()
        {
        }

        public static MultiUserCategoryItemKeys Instance()
        {
            return instance;
        }

        public string Friend()
        {
            return "Friend";
        }
    }
}
