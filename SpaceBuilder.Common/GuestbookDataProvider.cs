using System;
using System.Collections.Generic;
using System.Data;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base contract for a guestbook store: the guestbooks and their posts. Each application with
    /// guestbooks derives its own provider from it (e.g. UserGuestbookDataProvider).
    /// </summary>
    public abstract class GuestbookDataProvider
    {
        #region Guestbook

        public abstract void CreateUpdateGuestbook(Guestbook guestbook, DataProviderAction action);
        public abstract Guestbook GetGuestbook(int guestbookID);

        #endregion

        #region GuestbookPost

        /// <summary>
        /// Sets the post's PostID and PostDate.
        /// </summary>
        public abstract void CreateGuestbookPost(GuestbookPost post);
        public abstract void UpdatePostApprovalStatus(List<int> postIDs, bool isApproved);
        public abstract void UpdatePostAuditingStatus(List<int> postIDs, AuditingStatuses auditingStatus);
        public abstract void DeleteGuestbookPost(int postID);
        public abstract void DeleteGuestbookPost(List<int> postIDs);

        /// <summary>
        /// Deletes the posts older than beforeDays and returns how many were deleted.
        /// </summary>
        public abstract int BatchDeleteGuestbookPosts(int beforeDays);
        public abstract GuestbookPost GetGuestbookPost(int postID);

        /// <summary>
        /// pageIndex is 1-based; IDs come newest first.
        /// </summary>
        public abstract BlockPagingID GetGuestbookPosts(int maxRecords, int pageSize, int pageIndex, int guestBookID, ApprovalStatuses? approvalStatus, AuditingStatusesForDisplay? auditingStatusForDisplay);
        public abstract BlockPagingID GetGuestbookPostsForAdmin(int maxRecords, int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int? userID);

        #endregion

        #region Helper methods

        /// <summary>
        /// Reads the columns the guestbook's create procedure writes and its serialized extra
        /// properties.
        /// </summary>
        protected static Guestbook PopulateGuestbookFromIDataReader(IDataReader dr)
        {
            Guestbook guestbook = new Guestbook();
            guestbook.GuestbookID = Convert.ToInt32(dr["GuestbookID"]);
            guestbook.IsActive = Convert.ToBoolean(dr["IsActive"]);
            guestbook.MostRecentPostDate = Convert.ToDateTime(dr["MostRecentPostDate"]);
            guestbook.EnableAnonymousPosting = Convert.ToBoolean(dr["EnableAnonymousPosting"]);
            guestbook.PostCount = Convert.ToInt32(dr["PostCount"]);
            guestbook.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return guestbook;
        }

        /// <summary>
        /// Reads the columns the post's create procedure writes, plus PostID, PostDate and the
        /// serialized extra properties.
        /// </summary>
        protected static GuestbookPost PopulateGuestbookPostFromIDataReader(IDataReader dr)
        {
            GuestbookPost post = new GuestbookPost();
            post.PostID = Convert.ToInt32(dr["PostID"]);
            post.ParentID = Convert.ToInt32(dr["ParentID"]);
            post.ParentUserID = Convert.ToInt32(dr["ParentUserID"]);
            post.IsPrivate = Convert.ToBoolean(dr["IsPrivate"]);
            post.GuestbookID = Convert.ToInt32(dr["GuestbookID"]);
            post.UserID = Convert.ToInt32(dr["UserID"]);
            post.Author = Convert.ToString(dr["Author"]);
            post.Subject = Convert.ToString(dr["Subject"]);
            post.Body = Convert.ToString(dr["Body"]);
            post.IsApproved = Convert.ToBoolean(dr["IsApproved"]);
            post.AuditingStatus = (AuditingStatuses)Convert.ToInt32(dr["AuditingStatus"]);
            post.UserHostAddress = Convert.ToString(dr["UserHostAddress"]);
            post.PostDate = Convert.ToDateTime(dr["PostDate"]);
            post.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return post;
        }

        #endregion
    }
}
