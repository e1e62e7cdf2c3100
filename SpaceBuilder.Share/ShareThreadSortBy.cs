namespace SpaceBuilder.Share
{
    /// <summary>
    /// The orders of the site share rankings; each sorts by its column, the largest first.
    /// </summary>
    public enum ShareThreadSortBy
    {
        BackerCount,
        CommentCount,
        DateCreated,
        DayHitTimes,
        DayUserCount,
        DissenterCount,
        HitTimes,
        StageHitTimes,
        StageUserCount,
        UserCount
    }
}
