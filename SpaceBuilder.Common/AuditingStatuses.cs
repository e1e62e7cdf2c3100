namespace SpaceBuilder.Common
{
    /// <summary>
    /// The auditing state of a piece of content, stored as its number. The numbers are those of
    /// AuditingStatusesForDisplay that the lists filter on.
    /// </summary>
    public enum AuditingStatuses
    {
        /// <summary>
        /// Refused by an administrator (AuditingStatusesForDisplay.Rejected).
        /// </summary>
        Rejected = 10,

        /// <summary>
        /// Waiting for an administrator's audit (AuditingStatusesForDisplay.Waiting).
        /// </summary>
        Unaudited = 20,

        /// <summary>
        /// Changed since its audit and waiting for another (AuditingStatusesForDisplay.Again).
        /// </summary>
        Again = 30,

        /// <summary>
        /// Not audited, as its author needs no auditing, and shown like approved content
        /// (AuditingStatusesForDisplay.Approved).
        /// </summary>
        UnAudited_PublicAccessible = 40
    }
}
