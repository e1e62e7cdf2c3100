namespace SpaceBuilder.Common
{
    /// <summary>
    /// How strictly a kind of content is audited; Auditings compares the site's degree for an
    /// item with the one a caller asks for.
    /// </summary>
    public enum AuditingStrictDegrees
    {
        /// <summary>
        /// The least strict degree: content is audited whenever its item is audited at all.
        /// </summary>
        Lenient = 1,

        Middle = 2,

        /// <summary>
        /// Only what the strictest auditing asks for is audited.
        /// </summary>
        StrictUser = 3
    }
}
