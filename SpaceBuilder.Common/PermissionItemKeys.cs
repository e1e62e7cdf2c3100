namespace SpaceBuilder.Common
{
    /// <summary>
    /// Keys of the permission items. Parts add their own keys as extension methods.
    /// </summary>
    public class PermissionItemKeys
    {
        private static readonly PermissionItemKeys instance = new PermissionItemKeys();

        private PermissionItemKeys()
        {
        }

        public static PermissionItemKeys Instance()
        {
            return instance;
        }
    }
}
