namespace SpaceBuilder.Common
{
    /// <summary>
    /// Keys of the actions that earn or cost users points. Parts add their own keys as extension methods.
    /// </summary>
    public class UserPointItemKeys
    {
        private static readonly UserPointItemKeys instance = new UserPointItemKeys();

        private UserPointItemKeys()
        {
        }

        public static UserPointItemKeys Instance()
        {
            return instance;
        }
    }
}
