namespace SpaceBuilder.Common
{
    /// <summary>
    /// How strictly a kind of content is audited; Auditings compares the site's degree for an
    /// item with the one a caller asks for.
    /// </summary>
    public enum AuditingStrictDegrees
    {
        Middle = 2,

        /// <summary>
        /// Only what the strictest auditing asks for is audited.
        /// </summary>
        StrictUser = 3
    }
}
