namespace SpaceBuilder.Vote
{
    /// <summary>
    /// The first three counts cover the whole site for site administrators; the Club ones cover
    /// only polls a club started.
    /// </summary>
    public enum VoteManageableCounts
    {
        #region 网站管理员可以看到的网站全部发起投票

        /// <summary>
        /// 等待审核投票数
        /// </summary>
        PendingThreadCount,

        /// <summary>
        /// 等待再次通过的投票数
        /// </summary>
        AgainThreadCount,

        /// <summary>
        /// 等待审核意见数
        /// </summary>
        PendingCommentCount,

        #endregion

        #region 群组Owner,Administrator和SuperAdmin可以看到自己群发起投票

        /// <summary>
        /// 等待审核投票数
        /// </summary>
        PendingClubThreadCount,

        /// <summary>
        /// 等待再次通过的投票数
        /// </summary>
        AgainClubThreadCount,

        /// <summary>
        /// 等待审核意见数
        /// </summary>
        PendingClubCommentCount
        #endregion

    }

    public enum VoteOwnerTypes
    {
        User,

        Club,

        Site
    }

    /// <summary>
    /// Numbering starts at 1, so a zero value matches no scope.
    /// </summary>
    public enum VoteScopes
    {
        myCreated = 1,

        myJoined = 2,

        myFriend = 3
    }

    /// <summary>
    /// Values are fixed explicitly; keep them stable if they are stored or passed as numbers.
    /// </summary>
    public enum FullTextQueryVoteThreadsSortBy
    {
        Relevance = 0,

        LastUpdatedDate = 1
    }

    public enum VoteStatuses
    {
        /// <summary>
        /// 进行中
        /// </summary>
        Publishing,

        /// <summary>
        /// 已截止
        /// </summary>
        Expired
    }

    public enum VoteThreadSortBy
    {
        DateCreated,

        CommentCount,

        VoterCount,

        /// <summary>
        /// 当前进度下浏览量，会根据进度更换时重置
        /// </summary>
        StageHitTimes,

        /// <summary>
        /// 始终记录的浏览量
        /// </summary>
        HitTimes

    }
}
