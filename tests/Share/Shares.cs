/*
 * Stores fixture shares through ShareDataProvider's create calls. CreateThread builds a public,
 * publicly accessible site share whose URL, subject and body all derive from the given salt.
 * CreateUserShare attaches a member's share to such a thread. Callers read the generated ThreadID
 * and UserThreadID from the returned objects.
 */
using SpaceBuilder.Common;
using SpaceBuilder.Share;

namespace SpaceBuilder.Tests.Share
{
    /// <summary>
    /// Stores the site shares and members' shares that the share tests start from, through the
    /// share provider's public calls.
    /// </summary>
    internal static class Shares
    {
        /// <summary>
        /// For salt "s9-rank-1" and user 9030, the URL ends in the salt, the subject is "Subject
        /// s9-rank-1" and the author "user9030". Unless a category is passed, the share's
        /// SiteCategoryID stays 0.
        /// </summary>
        public static ShareThread CreateThread(string urlSalt, int userID, MediaTypes mediaType = MediaTypes.Website, int siteCategoryID = 0)
        {
            UrlInfo urlInfo = new UrlInfo { URL = "http://example.org/" + urlSalt, UrlSalt = urlSalt, Subject = "Subject " + urlSalt, Body = "Body of " + urlSalt, ThumbnailUrl = string.Empty, PlayUrl = string.Empty, MediaType = mediaType };
            ShareThread thread = new ShareThread(urlInfo);
            thread.UserID = userID;
            thread.Author = "user" + userID;
            thread.SiteCategoryID = siteCategoryID;
            thread.ApplicationID = ApplicationIDs.Instance().Share();
            thread.AuditingStatus = AuditingStatuses.UnAudited_PublicAccessible;
            thread.PrivacyStatus = PrivacyStatuses.Public;
            ShareDataProvider.Instance().CreateUpdateShareThread(thread, DataProviderAction.Create);
            return thread;
        }

        /// <summary>
        /// The thread must already be stored, since its ThreadID links the member's share; the body
        /// names the thread's salt and privacy defaults to Public.
        /// </summary>
        public static UserShareThread CreateUserShare(ShareThread thread, int userID, PrivacyStatuses privacyStatus = PrivacyStatuses.Public)
        {
            UserShareThread userShare = new UserShareThread { ThreadID = thread.ThreadID, UserID = userID, Author = "user" + userID, Body = "my words on " + thread.URLSalt, PrivacyStatus = privacyStatus, UserHostAddress = "127.0.0.1" };
            ShareDataProvider.Instance().CreateUpdateUserShareThread(userShare, DataProviderAction.Create);
            return userShare;
        }
    }
}
