using System;
using SpaceBuilder.Common;

namespace SpaceBuilder.Vote
{
    /// <summary>
    /// Raises the vote events through VoteEventManager. A handler's exception is logged and
    /// swallowed, so it never stops the change that raised the event.
    /// </summary>
    public static class VoteEvents
    {
        public static void BeforeVoteCommentChange(VoteComment comment, VoteThread thread, ObjectState state)
        {
            try
            {
                VoteEventManager.Instance().ExecuteBeforeVoteCommentChangeEvents(comment, thread, state);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().Error("An event raised before a vote comment changed failed", ex);
            }
        }

        public static void AfterVoteCommentChange(VoteComment comment, VoteThread thread, ObjectState state)
        {
            try
            {
                VoteEventManager.Instance().ExecuteAfterVoteCommentChangeEvents(comment, thread, state);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().Error("An event raised after a vote comment changed failed", ex);
            }
        }

        public static void AfterPointChangeOfVoteComment(VoteComment comment, ObjectState state, UserPointDirection userPointDirection)
        {
            try
            {
                VoteEventManager.Instance().ExecutePointChangeOfVoteCommentEvents(comment, state, userPointDirection);
            }
            catch (Exception ex)
            {
                LoggerFactory.GetLogger().Error("An event raised after the points of a vote comment changed failed", ex);
            }
        }
    }
}
