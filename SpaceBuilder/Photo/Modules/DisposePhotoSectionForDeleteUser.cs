/*
 * Removes a user's photo data when the account is deleted. Init subscribes to both global delete
 * events. A plain delete calls PhotoThreads.DeleteUser, while delete-with-reassign passes the
 * target user name on to PhotoThreads.DeleteUserAndReassignContent. Exceptions from either call
 * are logged and not rethrown, so they do not reach the code that raised the event.
 */
using System;
using SpaceBuilder.Common;

namespace SpaceBuilder.Photo.Modules
{
    public class DisposePhotoSectionForDeleteUser : IGlobalModule
    {
        public void Init(GlobalEventManager gem, System.Xml.Linq.XElement node)
        {
            gem.UserDelete += new UserDeleteEventHandler(gem_UserDelete);
            gem.UserDeleteAndReassignContent += new UserDeleteEventHandler(gem_UserDeleteAndReassignContent);
        }

        void gem_UserDeleteAndReassignContent(User user, string reassignUserName)
        {
            try
            {
                PhotoThreads.DeleteUserAndReassignContent(user.UserID, reassignUserName);
            }
            catch (Exception ex)
            {
                Logger logger = LoggerFactory.GetLogger();
                logger.Error(ResourceManager.GetString("Message_DeleteUserAndMoveAlbumError", Globals.GetCurrentUserLanguage(), ApplicationIDs.Instance().Photo()), ex);
            }
        }

        /// <summary>
        /// reassignUserName is ignored here; the handler only shares the delegate signature.
        /// </summary>
        void gem_UserDelete(User user, string reassignUserName)
        {
            try
            {
                PhotoThreads.DeleteUser(user.UserID);
            }
            catch (Exception ex)
            {
                Logger logger = LoggerFactory.GetLogger();
                // Logs the same resource message as the reassignment handler, resolved in the
                // current request's language.
                logger.Error(ResourceManager.GetString("Message_DeleteUserAndMoveAlbumError", Globals.GetCurrentUserLanguage(), ApplicationIDs.Instance().Photo()), ex);
            }
        }
    }
}
