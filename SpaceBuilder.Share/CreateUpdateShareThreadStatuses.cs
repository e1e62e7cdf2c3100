namespace SpaceBuilder.Share
{
    /// <summary>
    /// The outcome of storing a site share, as spb_ShareThread_CreateUpdate returns it.
    /// </summary>
    public enum CreateUpdateShareThreadStatuses
    {
        UnknownFailure = 0,

        Success = 1
    }
}
