namespace SpaceBuilder.Common
{
    /// <summary>
    /// Keys of the kinds of content that can be audited. Parts add their own keys as extension methods.
    /// </summary>
    public class AuditingItemKeys
    {
        private static readonly AuditingItemKeys instance = new AuditingItemKeys();

        private AuditingItemKeys()
        {
        }

        public static AuditingItemKeys Instance()
        {
            return instance;
        }

        public string GuestbookPost()
        {
            return "GuestbookPost";
        }
    }
}
