namespace SpaceBuilder.Common
{
    /// <summary>
    /// Keys of the kinds of activities. Parts add their own keys as extension methods.
    /// </summary>
    public class ActivityItemKeys
    {
        private static readonly ActivityItemKeys instance = new ActivityItemKeys();

        private ActivityItemKeys()
        {
        }

        public static ActivityItemKeys Instance()
        {
            return instance;
        }
    }
}
