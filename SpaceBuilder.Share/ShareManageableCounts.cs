namespace SpaceBuilder.Share
{
    /// <summary>
    /// The counts of share content waiting for the administrators.
    /// </summary>
    public enum ShareManageableCounts
    {
        PendingThreadCount,
        AgainThreadCount,
        PendingCommentCount
    }
}
