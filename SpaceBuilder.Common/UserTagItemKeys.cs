namespace SpaceBuilder.Common
{
    /// <summary>
    /// Keys of the kinds of items that members tag. Parts add their own keys as extension methods;
    /// a key names the tables of its tags ({prefix}_{key}sInUserTags, ...).
    /// </summary>
    public class UserTagItemKeys
    {
        private static readonly UserTagItemKeys instance = new UserTagItemKeys();

        private UserTagItemKeys()
        {
        }

        public static UserTagItemKeys Instance()
        {
            return instance;
        }
    }
}
