namespace SpaceBuilder.Vote
{
    /// <summary>
    /// 投票對象事件參數
    /// </summary>
    public class VoteEventArgs : SpaceBuilder.Common.GlobalEventArgs
    {
        /// <summary>
        /// 實體化投票對象事件參數
        /// </summary>
        public VoteEventArgs()
            : base()
        {
        }

        /// <summary>
        /// 實體化投票對象事件參數
        /// </summary>
        /// <param name="state">執行目的</param>
        /// <param name="applicationID">應用程式編號</param>
        public VoteEventArgs(SpaceBuilder.Common.ObjectState state, int applicationID)
            : base(state, applicationID)
        {
        }
    }
}
