/*
 * Raises each photo event through the PhotoEventManager singleton, passing the arguments unchanged
 * to the matching Execute method. Every raise goes through Raise, so a failing handler is logged
 * under the event's name and never reaches the caller. The comment events are called
 * BeforePhotoPostChange and AfterPhotoPostChange here but use the manager's comment methods. The
 * point and tag events exist only in an After form.
 */
using System;

using SpaceBuilder.Common;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// Raises the events of PhotoEventManager. A handler's exception is logged and goes no
    /// further, so it never undoes or stops the change that raised the event.
    /// </summary>
    public static class PhotoEvents
    {
        public static void BeforePhotoSectionChange(PhotoSection photoSection, ObjectState state)
        {
            Raise(() => PhotoEventManager.Instance().ExecuteBeforePhotoSectionChangeEvents(photoSection, state), "BeforePhotoSectionChange");
        }

        public static void AfterPhotoSectionChange(PhotoSection photoSection, ObjectState state)
        {
            Raise(() => PhotoEventManager.Instance().ExecuteAfterPhotoSectionChangeEvents(photoSection, state), "AfterPhotoSectionChange");
        }

        public static void BeforePhotoThreadChange(PhotoThread photo, ObjectState state)
        {
            Raise(() => PhotoEventManager.Instance().ExecuteBeforePhotoThreadChangeEvents(photo, state), "BeforePhotoThreadChange");
        }

        public static void AfterPhotoThreadChange(PhotoThread photo, ObjectState state)
        {
            Raise(() => PhotoEventManager.Instance().ExecuteAfterPhotoThreadChangeEvents(photo, state), "AfterPhotoThreadChange");
        }

        public static void BeforePhotoPostChange(PhotoComment photoComment, ObjectState state)
        {
            Raise(() => PhotoEventManager.Instance().ExecuteBeforePhotoCommentChangeEvents(photoComment, state), "BeforePhotoPostChange");
        }

        public static void AfterPhotoPostChange(PhotoComment photoComment, ObjectState state)
        {
            Raise(() => PhotoEventManager.Instance().ExecuteAfterPhotoCommentChangeEvents(photoComment, state), "AfterPhotoPostChange");
        }

        public static void AfterPointChangeOfPhotoComment(PhotoComment photoComment, ObjectState state, UserPointDirection userPointDirection)
        {
            Raise(() => PhotoEventManager.Instance().ExecutePointChangeOfPhotoCommentEvents(photoComment, state, userPointDirection), "AfterPointChangeOfPhotoComment");
        }

        public static void AfterTagUserInPhotoChange(TagUserInPhoto tagUserInPhoto, ObjectState state)
        {
            Raise(() => PhotoEventManager.Instance().ExecuteAfterTagUserInPhotoChangeEvents(tagUserInPhoto, state), "AfterTagUserInPhotoChange");
        }

        /// <summary>
        /// The manager is fetched inside the lambda, so an exception thrown while getting
        /// PhotoEventManager.Instance() is caught and logged just like one thrown by a handler.
        /// </summary>
        private static void Raise(Action execute, string eventName)
        {
            try
            {
                // Runs the manager's Execute method, which calls whatever handlers are subscribed
                // for this event.
                execute();
            }
            catch (Exception ex)
            {
                // eventName is the name of the PhotoEvents method that raised the event, e.g.
                // "AfterPhotoThreadChange", so the message identifies the raise that failed. The
                // exception object itself goes to the logger along with the message.
                LoggerFactory.GetLogger().Error(string.Format("A handler of the photo event {0} failed.", eventName), ex);
            }
        }
    }
}
