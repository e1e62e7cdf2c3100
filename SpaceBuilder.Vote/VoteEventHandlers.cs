/*
 * Declares delegate signatures for vote thread, vote comment and vote record events; each delegate
 * receives GlobalEventArgs.
 */
using System.Collections.Generic;
using SpaceBuilder.Common;

namespace SpaceBuilder.Vote
{
    //投票事件委托
    public delegate void VoteThreadEventHandler(VoteThread voteThread, GlobalEventArgs e);

    /// <summary>
    /// The point-change variants also pass a UserPointDirection.
    /// </summary>
    public delegate void PointChangeOfVoteThreadHandler(VoteThread voteThread, GlobalEventArgs e, UserPointDirection userPointDirection);

    public delegate void VoteCommentEventHandler(VoteComment voteComment, VoteThread thread, GlobalEventArgs e);

    public delegate void PointChangeOfVoteCommentHandler(VoteComment comment, GlobalEventArgs e, UserPointDirection userPointDirection);

    /// <summary>
    /// Handlers receive a list of VoteRecord entries together with their VoteThread.
    /// </summary>
    public delegate void VoteEventHandler(IList<VoteRecord> records, VoteThread thread, GlobalEventArgs e);

   
}
