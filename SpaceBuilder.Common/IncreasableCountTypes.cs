namespace SpaceBuilder.Common
{
    /// <summary>
    /// The counts that are increased in memory and saved in batches by a Counter.
    /// </summary>
    public enum IncreasableCountTypes
    {
        AnnouncementCount,

        /// <summary>
        /// Views of a post (a thread of an application).
        /// </summary>
        Post,

        PhotoCount,
        PhotoCommentCount
    }
}
