using System.Collections.Generic;
using System.IO;

using SpaceBuilder.Caching;
using SpaceBuilder.Common;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// Reads photos and handles a member's photos as a whole (deletion, reassignment) and the
    /// merge of site categories.
    /// </summary>
    public static class PhotoThreads
    {
        /// <summary>
        /// The photo, or null when there is none or (when auditingStatusForDisplay is given) its
        /// auditing status is not one the display shows. Its picture is tied to the owner's album:
        /// the files of an album lie in the album's folder of the photo storage.
        /// </summary>
        public static PhotoThread GetThread(int threadID, AuditingStatusesForDisplay? auditingStatusForDisplay, bool isRealTime)
        {
            string cacheKey = GetCacheKey_Thread(threadID);
            PhotoThread thread = CacheRepository.Get(cacheKey, isRealTime) as PhotoThread;
            if (thread == null)
            {
                thread = PhotoDataProvider.Instance().GetPhoto(threadID);
                if (thread != null)
                    thread.Attachment.AssociateID = thread.OwnerUserID;
                CacheRepository.Add(cacheKey, thread, CachingExpirationTypes.UsualSingleObject);
            }

            if (thread == null || thread.IsDeletedInDataBase)
                return null;
            if (auditingStatusForDisplay.HasValue && !Auditings.IsInDisplayScope(thread.AuditingStatus, auditingStatusForDisplay.Value))
                return null;
            return thread;
        }

        /// <summary>
        /// A page (from 1) of photos, newest first, of one owner (any when ownerUserID is 0 or
        /// less) whose auditing status the display shows and whose subject holds the keywords.
        /// </summary>
        public static PagingDataSet<PhotoThread> GetThreadsForAdmin(int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int ownerUserID, string subjectKeywords)
        {
            BlockPagingID ids = PhotoDataProvider.Instance().GetPhotoIDsForAdmin(PhotoConfiguration.Instance().PrimaryMaxRecords, pageSize, pageIndex, auditingStatusForDisplay, ownerUserID, subjectKeywords);

            List<PhotoThread> threads = new List<PhotoThread>();
            foreach (int id in ids.GetAll())
            {
                PhotoThread thread = GetThread(id, null, true);
                if (thread != null)
                    threads.Add(thread);
            }

            return new PagingDataSet<PhotoThread>(threads) { PageIndex = pageIndex, PageSize = pageSize, TotalRecords = ids.TotalRecords };
        }

        /// <summary>
        /// Deletes the member's album, photos and their comments, with the pictures.
        /// </summary>
        public static void DeleteUser(int userID)
        {
            DeleteUserAndReassignContent(userID, string.Empty);
        }

        /// <summary>
        /// Gives the member's photos to the member named reassignUserName, with their pictures;
        /// an empty name deletes them as DeleteUser does.
        /// </summary>
        public static void DeleteUserAndReassignContent(int userID, string reassignUserName)
        {
            List<int> threadIDs = PhotoDataProvider.Instance().GetThreadIDs(userID);

            PhotoDataProvider.Instance().DeleteUserAndReassignContent(userID, reassignUserName);

            FileStorageProvider storage = FileStorageProvider.Instance(PhotoAttachmentManager.Instance().StorageProviderName);
            string albumPath = AttachmentManager.GetStorageRelativePath(storage, userID);
            foreach (int threadID in threadIDs)
            {
                CacheRepository.Remove(GetCacheKey_Thread(threadID));

                // A photo given to another member takes its picture to his album's folder.
                PhotoThread thread = GetThread(threadID, null, true);
                IFile file = thread == null ? null : storage.GetFile(albumPath, thread.FileName);
                if (file != null)
                {
                    using (Stream stream = file.OpenReadStream())
                        storage.AddOrUpdateFile(thread.Attachment.GetRelativePath(), thread.FileName, stream);
                }
            }

            PhotoAttachmentManager.Instance().DeleteAttachmentsByOwnerID(userID);
        }

        /// <summary>
        /// Moves the photos of one site category to another (before the categories are merged).
        /// </summary>
        public static void ChangeSiteCategories(int fromSiteCategoryID, int toSiteCategoryID)
        {
            PhotoDataProvider.Instance().UpdatePhotoSiteCategories(fromSiteCategoryID, toSiteCategoryID);
        }

        private static string GetCacheKey_Thread(int threadID)
        {
            return "PhotoThread:" + threadID;
        }
    }
}
