using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// The share module's auditing item keys.
    /// </summary>
    public static class AuditingItemKeysExtensions
    {
        public static string ShareComment(this AuditingItemKeys auditingItemKeys)
        {
            return "ShareComment";
        }
    }
}
