namespace SpaceBuilder.Common
{
    /// <summary>
    /// Whether an item is approved; the number is that of its IsApproved bit.
    /// </summary>
    public enum ApprovalStatuses
    {
        UnApproved = 0,
        Approved = 1
    }
}
