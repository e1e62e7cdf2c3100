/*
 * Each public method wraps its call into VoteEventManager in a lambda and hands it to Raise, which
 * runs it inside a try block and logs any exception under the method's own message. Instance() is
 * called inside that lambda, so a failure while getting the manager is caught and logged in the
 * same way.
 */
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
            Raise(() => VoteEventManager.Instance().ExecuteBeforeVoteCommentChangeEvents(comment, thread, state), "An event raised before a vote comment changed failed");
        }

        public static void AfterVoteCommentChange(VoteComment comment, VoteThread thread, ObjectState state)
        {
            Raise(() => VoteEventManager.Instance().ExecuteAfterVoteCommentChangeEvents(comment, thread, state), "An event raised after a vote comment changed failed");
        }

        public static void AfterPointChangeOfVoteComment(VoteComment comment, ObjectState state, UserPointDirection userPointDirection)
        {
            Raise(() => VoteEventManager.Instance().ExecutePointChangeOfVoteCommentEvents(comment, state, userPointDirection), "An event raised after the points of a vote comment changed failed");
        }

        private static void Raise(Action execute, string failure)
        {
            try
            {
                execute();
            }
            catch (Exception ex)
            {
                // The exception is logged as an error with the failure text and goes no further,
                // so the caller is never told that a handler failed.
                LoggerFactory.GetLogger().Error(failure, ex);
            }
        }
    }
}
