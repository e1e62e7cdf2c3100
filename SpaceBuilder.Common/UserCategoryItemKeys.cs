namespace SpaceBuilder.Common
{
    /// <summary>
    /// Keys of the kinds of user categories. Parts add their own keys as extension methods.
    /// </summary>
    public class UserCategoryItemKeys
    {
        private static readonly UserCategoryItemKeys instance = new UserCategoryItemKeys();

        private UserCategoryItemKeys()
        {
        }

        public static UserCategoryItemKeys Instance()
        {
            return instance;
        }
    }
}
