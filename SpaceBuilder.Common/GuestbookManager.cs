/*
 * Manages guestbook posts and guestbooks for one application. It caches single posts, guestbooks
 * and, for each guestbook and approval status, blocks of post IDs. Subclasses supply the data
 * provider and the application ID, which prefixes every cache key so that applications stay apart.
 * Cache changes follow the provider call in every write. Create and Delete also fire before and
 * after change events. Reads try the cache and fall back to the provider. Pages resolve IDs to
 * posts one at a time through GetGuestbookPost, so a deleted or missing post drops out of its
 * page. UserGuestbookManager is the singleton for user guestbooks.
 */
using System.Collections.Generic;
using SpaceBuilder.Caching;
using SpaceBuilder.Common;

namespace SpaceBuilder.Common
{
    public abstract class GuestbookManager
    {
        public abstract GuestbookDataProvider DataProvider { get; }
        public abstract int ApplicationID { get; }
        /// <summary>
        /// Passed to every provider query for post IDs in this class.
        /// </summary>
        protected static readonly int MaxRecords = 100000;
        /// <summary>
        /// With 20 per page and 30 cacheable pages, one cached ID block holds 600 IDs. Page 31 and
        /// beyond go to the provider.
        /// </summary>
        private int pageSize = 20;
        private int cacheablePageCount = 30;

        protected GuestbookManager()
        { }

        /// <summary>
        /// Once formatted, this yields the same key as GetCacheKey_GuestbookPost, for example
        /// "3_GuestbookPost:7" for application 3 and post 7. Writes use this pattern and reads use
        /// that method, so the two must stay in step or cached posts are missed.
        /// </summary>
        protected string CacheKeyPattern_SingleGuestbookPost {
            get {
                return ApplicationID + "_GuestbookPost:{0}";
            }
        }
        #region Create

        public virtual void Create(GuestbookPost post)
        {
            // The status is chosen before the before-change event, so handlers see it. Users
            // needing middle-degree auditing start Unaudited.
            if (Auditings.NeedAuditing(post.UserID, AuditingItemKeys.Instance().GuestbookPost(), AuditingStrictDegrees.Middle))
                post.AuditingStatus = AuditingStatuses.Unaudited;
            else
                post.AuditingStatus = AuditingStatuses.UnAudited_PublicAccessible;
            // The before event runs ahead of the provider write. PostID is read only after
            // CreateGuestbookPost, for the single-post key.
            ServiceEvents.BeforeGuestbookPostChange(post, new GlobalEventArgs(ObjectState.Create, this.ApplicationID));
            DataProvider.CreateGuestbookPost(post);
            // Dropping the guestbook entry makes the next GetGuestbook reload it from the
            // provider.
            CacheRepository.Remove(GetCacheKey_Guestbook(post.GuestbookID));
            CacheRepository.Add(string.Format(CacheKeyPattern_SingleGuestbookPost, post.PostID),
                    post, CachingExpirationTypes.SingleObject);
            ServiceEvents.AfterGuestbookPostChange(post, new GlobalEventArgs(ObjectState.Create, this.ApplicationID));
            string cacheKey = GetCacheKey_GuestBookPosts(post.GuestbookID, null);
            // Only a cached ID list gets the new ID, at the front, so page 1 shows the new post
            // without another load; a list not cached is loaded with it on its next read.
            BlockPagingID BPI = CacheRepository.Get(cacheKey, true) as BlockPagingID;
            if (BPI != null)
            {
                BPI.InsertIntoFirst(post.PostID);
                CacheRepository.Add(cacheKey, BPI, CachingExpirationTypes.UntilChanged);
            }
            // The approved-only list gets the same prepend as the list of all posts, for an
            // approved post only.
            string cacheKeyApproved = GetCacheKey_GuestBookPosts(post.GuestbookID, ApprovalStatuses.Approved);
            BlockPagingID BPIfApproved = CacheRepository.Get(cacheKeyApproved, true) as BlockPagingID;
            if (BPIfApproved != null && post.IsApproved)
            {
                BPIfApproved.InsertIntoFirst(post.PostID);
                CacheRepository.Add(cacheKeyApproved, BPIfApproved, CachingExpirationTypes.UntilChanged);
            }
        }

        #endregion

        #region Update


        /// <summary>
        /// Update the post whether it is approved
        /// </summary>
        /// <param name="guestBookID">GuestBook ID</param>
        /// <param name="postIDs">the collection of post IDs which want to update </param>
        /// <param name="isApproved">whether the status of post is approved</param>
        public virtual void UpdateApproveStatus(int guestBookID, List<int> postIDs, bool isApproved)
        {
            // The provider is updated first, then cached posts are patched in place. IDs with no
            // live post are skipped. The list of all posts is left alone, as pages re-read each
            // post; the lists by approval status are dropped, as their membership changes.
            DataProvider.UpdatePostApprovalStatus(postIDs, isApproved);
            CacheRepository.Remove(GetCacheKey_GuestBookPosts(guestBookID, ApprovalStatuses.Approved));
            CacheRepository.Remove(GetCacheKey_GuestBookPosts(guestBookID, ApprovalStatuses.UnApproved));
            GuestbookPost p;
            foreach (int i in postIDs)
            {
                p = GetGuestbookPost(i, true);
                if (p != null)
                {
                    p.IsApproved = isApproved;
                    CacheRepository.AddOrReplace(string.Format(CacheKeyPattern_SingleGuestbookPost, p.PostID),
                         p, CachingExpirationTypes.SingleObject);
                }
            }
        }

        /// <summary>
        /// Cached posts are patched in place as in UpdateApproveStatus, but no ID list is dropped
        /// here. Lists loaded earlier keep the IDs they hold until they are reloaded.
        /// </summary>
        public virtual void UpdatePostAuditingStatus(List<int> postIDs, AuditingStatuses auditingStatus)
        {
            DataProvider.UpdatePostAuditingStatus(postIDs, auditingStatus);
            GuestbookPost p;
            foreach (int i in postIDs)
            {
                p = GetGuestbookPost(i, true);
                if (p != null)
                {
                    p.AuditingStatus = auditingStatus;
                    CacheRepository.AddOrReplace(string.Format(CacheKeyPattern_SingleGuestbookPost, p.PostID),
                             p, CachingExpirationTypes.SingleObject);
                }
            }

        }
        #endregion

        #region Delete

        /// <summary>
        /// Execute deleting a guestbook post
        /// </summary>
        /// <param name="postID">GuestbookPost ID</param>
        public virtual void Delete(int postID)
        {
            // The post is read live. An ID with no live post does nothing, so no event fires and
            // the provider is not called.
            GuestbookPost post = this.GetGuestbookPost(postID, true);
            if (post != null)
            {
                ServiceEvents.BeforeGuestbookPostChange(post, new GlobalEventArgs(ObjectState.Delete, this.ApplicationID));
                DataProvider.DeleteGuestbookPost(postID);
                CacheRepository.Remove(GetCacheKey_Guestbook(post.GuestbookID));
                ServiceEvents.AfterGuestbookPostChange(post, new GlobalEventArgs(ObjectState.Delete, this.ApplicationID));
                // The post is flagged and handed to MarkDeletion under its key. A flagged post
                // found in the cache makes GetGuestbookPost return null. Cached ID lists still
                // hold the ID, and pages skip it.
                post.IsDeletedInDataBase = true;
                CacheRepository.MarkDeletion(string.Format(CacheKeyPattern_SingleGuestbookPost, post.PostID),
                    post, CachingExpirationTypes.SingleObject);
            }
        }

        /// <summary>
        /// Execute batch deleting the guestbook posts
        /// </summary>
        /// <param name="postIDs">The GuestbookPost ID collection</param>
        public virtual void Delete(List<int> postIDs)
        {
            // All before events fire first, for found posts only. The provider then gets every ID,
            // found or not, in one call. The after steps then run for each found post.
            List<GuestbookPost> guestbookPosts = new List<GuestbookPost>();
            GuestbookPost post;
            foreach (int i in postIDs)
            {
                post = this.GetGuestbookPost(i, true);
                if (post != null)
                {
                    guestbookPosts.Add(post);
                    ServiceEvents.BeforeGuestbookPostChange(post, new GlobalEventArgs(ObjectState.Delete, this.ApplicationID));
                }
            }
            DataProvider.DeleteGuestbookPost(postIDs);

            foreach (GuestbookPost p in guestbookPosts)
            {
                post = p;
                CacheRepository.Remove(GetCacheKey_Guestbook(post.GuestbookID));
                ServiceEvents.AfterGuestbookPostChange(post, new GlobalEventArgs(ObjectState.Delete, this.ApplicationID));
                post.IsDeletedInDataBase = true;
                CacheRepository.MarkDeletion(string.Format(CacheKeyPattern_SingleGuestbookPost, post.PostID),
                   post, CachingExpirationTypes.SingleObject);
            }
        }

        /// <summary>
        /// Passes straight through to the provider and returns its result. No cache entry is
        /// touched, so cached posts and ID lists stay as they are.
        /// </summary>
        public virtual int BatchDeleteGuestbookPosts(int beforeDays)
        {
            return DataProvider.BatchDeleteGuestbookPosts(beforeDays);
        }
        #endregion

        #region Read

        /// <summary>
        /// isRealTime goes to the cache read. On a miss, the provider result is cached as a single
        /// object. A post flagged as deleted yields null, like a missing one.
        /// </summary>
        public virtual GuestbookPost GetGuestbookPost(int postID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_GuestbookPost(postID);
            GuestbookPost post = CacheRepository.Get(cacheKey, isRealTime) as GuestbookPost;
            if (post == null)
            {
                post = DataProvider.GetGuestbookPost(postID);
                CacheRepository.Add(cacheKey, post, CachingExpirationTypes.SingleObject);
            }
            if (post == null) return null;
            return post.IsDeletedInDataBase ? null : post;
        }

        /// <summary>
        /// Getting a paging GuestbookPost collection
        /// </summary>
        /// <param name="pageIndex">Page index</param>
        /// <param name="guestBookID">GuestBook ID</param>
        /// <param name="approvalStatus">approvalStatus</param>
        /// <param name="entityIsRealTime">the post object is whether in real time status to read</param>
        /// <returns>GuestbookPost collection</returns>
        public virtual PagingDataSet<GuestbookPost> GetGuestbookPosts(int pageIndex, int guestBookID, ApprovalStatuses? approvalStatus, bool entityIsRealTime)
        {
            List<int> postIDs;
            BlockPagingID blockPagingID = null;
            // For example, page 5 is cut from the cached 600-ID block. Page 31 asks the provider
            // for 20 IDs at index 31 and is never cached. An index of 0 or below also takes the
            // cached path.
            if (pageIndex <= this.cacheablePageCount)
            {
                blockPagingID = GetGuestbookPostIDs(guestBookID, approvalStatus);
                postIDs = blockPagingID.GetPagingIDs(this.pageSize, pageIndex);
            }
            else
            {
                blockPagingID=this.DataProvider.GetGuestbookPosts(MaxRecords, this.pageSize, pageIndex, guestBookID, approvalStatus, SiteSettingsManager.GetSiteSettings().AuditingStatusesForPublicDisplay);
                postIDs = blockPagingID.GetAll();
            }

            // entityIsRealTime goes to each post read. TotalRecords comes from the ID block, so it
            // can count posts that the page skipped.
            IList<GuestbookPost> posts = this.PopulateGuestbookPostsFromIDs(postIDs, entityIsRealTime);

            return new PagingDataSet<GuestbookPost>(posts) { PageIndex = pageIndex, PageSize = this.pageSize, TotalRecords = blockPagingID.TotalRecords };
        }

        /// <summary>
        /// On a miss this loads the first 30 pages of IDs, filtered by the site's auditing statuses
        /// for public display as they stand at load time, and caches them UntilChanged.
        /// </summary>
        private BlockPagingID GetGuestbookPostIDs(int guestBookID, ApprovalStatuses? approvalStatus)
        {
            string cacheKey = this.GetCacheKey_GuestBookPosts(guestBookID, approvalStatus);
            BlockPagingID BPI = CacheRepository.Get(cacheKey, true) as BlockPagingID;

            if (BPI == null)
            {
                BPI = this.DataProvider.GetGuestbookPosts(MaxRecords, this.pageSize * this.cacheablePageCount, 1, guestBookID, approvalStatus, SiteSettingsManager.GetSiteSettings().AuditingStatusesForPublicDisplay);
                CacheRepository.Add(cacheKey, BPI, CachingExpirationTypes.UntilChanged);
            }

            return BPI;
        }

        /// <summary>
        /// Getting a paging GuestbookPost collection
        /// </summary>
        /// <param name="pageSize">Page Size</param>
        /// <param name="pageIndex">Page index</param>
        /// <param name="auditingStatusForDisplay">auditingStatusForDisplay</param>
        /// <param name="userID">User ID</param>
        /// <returns>GuestbookPost collection</returns>
        public virtual PagingDataSet<GuestbookPost> GetGuestbookPostsForAdmin(int pageSize, int pageIndex, AuditingStatusesForDisplay? auditingStatusForDisplay, int? userID)
        {
            // Skips the ID-list cache. Each call queries the provider with the caller's page size
            // and reads every post live.
            BlockPagingID blockPagingID = this.DataProvider.GetGuestbookPostsForAdmin(MaxRecords, pageSize, pageIndex, auditingStatusForDisplay, userID);
            IList<GuestbookPost> posts = this.PopulateGuestbookPostsFromIDs(blockPagingID.GetAll(),true);

            return new PagingDataSet<GuestbookPost>(posts) { PageIndex = pageIndex, PageSize = pageSize, TotalRecords = blockPagingID.TotalRecords };
        }

        /// <summary>
        /// Keeps the order of the IDs and drops posts that come back null, so a page can hold fewer
        /// posts than its page size.
        /// </summary>
        private IList<GuestbookPost> PopulateGuestbookPostsFromIDs(List<int> postIDs, bool isRealTime)
        {
            IList<GuestbookPost> collection = new List<GuestbookPost>();
            GuestbookPost post;
            foreach (int id in postIDs)
            {
                post = this.GetGuestbookPost(id, isRealTime);
                if (post != null) collection.Add(post);
            }
            return collection;
        }

        #endregion
        public virtual void UpdateGuestBook(Guestbook guestbook)
        {
            DataProvider.CreateUpdateGuestbook(guestbook, DataProviderAction.Update);
            // The cached entry is replaced with the passed guestbook rather than reloaded from the
            // provider.
            CacheRepository.AddOrReplace(GetCacheKey_Guestbook(guestbook.GuestbookID), guestbook, CachingExpirationTypes.RelativelyStatic);
        }
        /// <summary>
        /// Follows the same cache-then-provider path as GetGuestbookPost, with RelativelyStatic
        /// expiry. A guestbook flagged as deleted yields null.
        /// </summary>
        public virtual Guestbook GetGuestbook(int guestbookID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_Guestbook(guestbookID);
            Guestbook guestbook = CacheRepository.Get(cacheKey, isRealTime) as Guestbook;
            if (guestbook == null)
            {
                guestbook = DataProvider.GetGuestbook(guestbookID);
                CacheRepository.Add(cacheKey, guestbook, CachingExpirationTypes.RelativelyStatic);
            }
            if (guestbook == null)
                return null;
            return (guestbook.IsDeletedInDataBase) ? null : guestbook;
        }

        private string GetCacheKey_Guestbook(int guestbookID)
        {
            return string.Format("{0}_GuestBook:{1}", this.ApplicationID, guestbookID);
        }

        private string GetCacheKey_GuestBookPosts(int guestBookID, ApprovalStatuses? approvalStatus)
        {
            // A null status gives a key ending in "approvalStatus:", for example
            // "3_GuestBookPosts::guestBookID:4-approvalStatus:" for all posts of guestbook 4. That
            // key is separate from the Approved and UnApproved keys.
            return string.Format("{0}_GuestBookPosts::guestBookID:{1}-approvalStatus:{2}",
                this.ApplicationID, guestBookID, approvalStatus.ToString());
        }

        private string GetCacheKey_GuestbookPost(int postID)
        {
            return string.Format("{0}_GuestbookPost:{1}", this.ApplicationID, postID);
        }

    }



    public class UserGuestbookManager : GuestbookManager
    {
        private static readonly UserGuestbookManager defaultInstance = null;
        /// <summary>
        /// The static constructor makes the single instance that Instance returns. The provider and
        /// the application ID are looked up on each access.
        /// </summary>
        static UserGuestbookManager() { defaultInstance = new UserGuestbookManager(); }

        public static UserGuestbookManager Instance() { return defaultInstance; }

        public override GuestbookDataProvider DataProvider
        {
            get { return UserGuestbookDataProvider.Instance(); }
        }

        public override int ApplicationID
        {
            get { return ApplicationIDs.Instance().User(); }
        }
    }


}
