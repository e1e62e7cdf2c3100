namespace SpaceBuilder.Common
{
    /// <summary>
    /// Keys of the kinds of notices. Parts add their own keys as extension methods.
    /// </summary>
    public class NoticeItemKeys
    {
        private static readonly NoticeItemKeys instance = new NoticeItemKeys();

        private NoticeItemKeys()
        {
        }

        public static NoticeItemKeys Instance()
        {
            return instance;
        }
    }
}
