/*
 * Wraps each ShareEventManager hook for share threads, user share threads, comments and point
 * changes in a try/catch that logs the exception and does not rethrow it. Because of this, a
 * failing handler does not propagate its exception to the caller's add, edit or delete. The Before
 * methods are meant to run ahead of persistence and the After methods once it has finished. Each
 * method passes the entity and its ObjectState through unchanged, and the point methods also pass
 * the point direction.
 */
using System;

using SpaceBuilder.Common;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// 表示公共主题事件触发器的静态类。
    /// </summary>
    public static class ShareEvents
    {
        /// <summary>
        /// 在添加、修改、删除公共主题状态执行以前触发的事件。
        /// </summary>
        /// <param name="shareThread">公共主题状态</param>
        /// <param name="state">对象状态</param>
        public static void BeforeShareThreadChange(ShareThread shareThread, ObjectState state)
        {
            // Exceptions are caught rather than rethrown, so the caller cannot tell from this
            // method that a handler failed; only the log records it.
            try
            {
                ShareEventManager.Instance().ExecuteBeforeShareThreadChangeEvents(shareThread, state);
            }
            catch (Exception ex)
            {
                // The logger is fetched only on the failure path, so the normal path does no
                // logging work.
                Logger logger = LoggerFactory.GetLogger();
                logger.Error("执行添加、修改、删除分享，持久化以前触发的事件时出现错误", ex);
            }
        }
        /// <summary>
        /// 在添加、修改、删除公共主题状态执行以后触发的事件。
        /// </summary>
        /// <param name="shareThread">公共主题状态</param>
        /// <param name="state">对象状态</param>
        public static void AfterShareThreadChange(ShareThread shareThread, ObjectState state)
        {
            try
            {
                // Runs after the change is persisted; a handler failure here is logged, and this
                // method does not roll back what was already saved.
                ShareEventManager.Instance().ExecuteAfterShareThreadChangeEvents(shareThread, state);
            }
            catch (Exception ex)
            {
                Logger logger = LoggerFactory.GetLogger();
                logger.Error("执行添加、修改、删除分享，持久化以后触发的事件时出现错误", ex);
            }
        }

        /// <summary>
        /// 在添加、修改、删除用户公共主题状态执行以前触发的事件。
        /// </summary>
        /// <param name="userShareThread">用户公共主题状态</param>
        /// <param name="state">对象状态</param>
        public static void BeforeUserShareThreadChange(UserShareThread userShareThread, ObjectState state)
        {
            try
            {
                // Same pattern as the thread hooks, but for the per-user share entity, with its
                // own log message.
                ShareEventManager.Instance().ExecuteBeforeUserShareThreadChangeEvents(userShareThread, state);
            }
            catch (Exception ex)
            {
                Logger logger = LoggerFactory.GetLogger();
                logger.Error("执行添加、修改、删除用户分享，持久化以前触发的事件时出现错误", ex);
            }
        }
        /// <summary>
        /// 在添加、修改、删除用户公共主题状态执行以后触发的事件。
        /// </summary>
        /// <param name="userShareThread">用户公共主题状态</param>
        /// <param name="state">对象状态</param>
        public static void AfterUserShareThreadChange(UserShareThread userShareThread, ObjectState state)
        {
            try
            {
                // Failures are logged with a message naming user shares after persistence, which
                // separates them in the log from the site-wide thread hooks.
                ShareEventManager.Instance().ExecuteAfterUserShareThreadChangeEvents(userShareThread, state);
            }
            catch (Exception ex)
            {
                Logger logger = LoggerFactory.GetLogger();
                logger.Error("执行添加、修改、删除用户分享，持久化以后触发的事件时出现错误", ex);
            }
        }

        /// <summary>
        /// 在添加、修改、删除公共主题评论状态执行以前触发的事件。
        /// </summary>
        /// <param name="shareComment">公共主题评论状态</param>
        /// <param name="state">对象状态</param>
        public static void BeforeShareCommentChange(ShareComment shareComment, ObjectState state)
        {
            try
            {
                // Comment hooks follow the same before/after split as thread hooks.
                ShareEventManager.Instance().ExecuteBeforeShareCommentChangeEvents(shareComment, state);
            }
            catch (Exception ex)
            {
                Logger logger = LoggerFactory.GetLogger();
                logger.Error("执行添加、修改、删除分享评论，持久化以前触发的事件时出现错误", ex);
            }
        }
        /// <summary>
        /// 在添加、修改、删除公共主题评论状态执行以后触发的事件。
        /// </summary>
        /// <param name="shareComment">公共主题评论状态</param>
        /// <param name="state">对象状态</param>
        public static void AfterShareCommentChange(ShareComment shareComment, ObjectState state)
        {
            try
            {
                // An exception raised by a handler after the comment is saved ends up only in the
                // log.
                ShareEventManager.Instance().ExecuteAfterShareCommentChangeEvents(shareComment, state);
            }
            catch (Exception ex)
            {
                Logger logger = LoggerFactory.GetLogger();
                logger.Error("执行 添加、修改、删除分享评论，持久化以后触发的事件时出现错误", ex);
            }
        }


        /// <summary>
        /// 在执行添加、修改、删除分享，持久化以后出发的事件。
        /// </summary>
        /// <param name="thread">公共主题状态。</param>
        /// <param name="state">主题的数据状态。</param>
        /// <param name="userPointDirection">用户积分方向。</param>
        public static void AfterPointChangeOfShareThread(ShareThread thread, ObjectState state, UserPointDirection userPointDirection)
        {
            try
            {
                // The point direction is forwarded unchanged to the point-change handlers along
                // with the thread and its state.
                ShareEventManager.Instance().ExecutePointChangeOfShareThreadEvents(thread, state, userPointDirection);
            }
            catch (Exception ex)
            {
                Logger logger = LoggerFactory.GetLogger();
                logger.Error("执行分享积分变化并在持久化之后触发事件时出现错误", ex);
            }
        }
        /// <summary>
        /// 在执行添加、修改、删除分享评论，持久化以后出发的事件。
        /// </summary>
        /// <param name="comment">评论状态。</param>
        /// <param name="state">评论的数据状态。</param>
        /// <param name="userPointDirection">用户积分方向。</param>
        public static void AfterPointChangeOfShareComment(ShareComment comment, ObjectState state, UserPointDirection userPointDirection)
        {
            try
            {
                // Uses the same log message as the thread version above, so the logged exception
                // itself is what tells a comment failure apart from a thread failure.
                ShareEventManager.Instance().ExecutePointChangeOfShareCommentEvents(comment, state, userPointDirection);
            }
            catch (Exception ex)
            {
                Logger logger = LoggerFactory.GetLogger();
                logger.Error("执行分享积分变化并在持久化之后触发事件时出现错误", ex);
            }
        }
    }
}
