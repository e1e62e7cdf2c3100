using SpaceBuilder.Common;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// Returns the fixed key "PhotoComment"; the receiver value is never read.
    /// </summary>
    public static class AuditingItemKeysExtensions
    {
        public static string PhotoComment(this AuditingItemKeys auditingItemKeys)
        {
            return "PhotoComment";
        }
    }
}
