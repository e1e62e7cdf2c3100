namespace SpaceBuilder.Common
{
    /// <summary>
    /// Which auditing states a list shows. The single states match AuditingStatus by equality;
    /// the combined ones match every status numbered above their own.
    /// </summary>
    public enum AuditingStatusesForDisplay
    {
        /// <summary>
        /// Every status from Rejected up.
        /// </summary>
        WaitingOrRejected = 9,

        Rejected = 10,

        /// <summary>
        /// Every status from Waiting up.
        /// </summary>
        WaitingOrApproved = 19,

        Waiting = 20,

        /// <summary>
        /// Every status from Again up.
        /// </summary>
        AgainOrApproved = 29,

        /// <summary>
        /// Changed since its audit and waiting for another.
        /// </summary>
        Again = 30,

        Approved = 40
    }
}
