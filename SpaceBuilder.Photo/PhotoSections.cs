/*
 * Coordinates photo sections between callers, the PhotoDataProvider and the cache. A write cleans
 * the name and description and, when censorship is on, censors them. It then raises a before
 * event, stores through the provider, raises an after event and finally refreshes the section's
 * per-owner cache entry. Reads try the cache first and fall back to the provider. Lists come from
 * a cached block of owner IDs that is paged and then resolved section by section through Get, so
 * missing or deleted sections drop out.
 */
using System.Collections.Generic;

using SpaceBuilder.Caching;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// Provides the create, update, delete and listing operations of photo sections
    /// </summary>
    public static class PhotoSections
    {
        #region Common Operator

        /// <summary>
        /// Cleaning and censoring come before the events and the store, so handlers and storage see
        /// the same text.
        /// </summary>
        public static void Create(PhotoSection photoSection)
        {
            //filter the section name and description first
            photoSection.SectionName = HtmlScrubber.Clean(photoSection.SectionName, true, true);
            photoSection.Description = HtmlScrubber.Clean(photoSection.Description, true, true);

            if (SiteSettingsManager.GetSiteSettings().EnableCensorship)
            {
                photoSection.SectionName = Censors.CensorPost(photoSection.SectionName);
                photoSection.Description = Censors.CensorPost(photoSection.Description);
            }

            //raise the event
            PhotoEvents.BeforePhotoSectionChange(photoSection, ObjectState.Create);

            PhotoDataProvider.Instance().CreateUpdateSection(photoSection, DataProviderAction.Create);

            //raise the event
            PhotoEvents.AfterPhotoSectionChange(photoSection, ObjectState.Create);

            // Caches the just-written section under its owner key for one minute, so an immediate
            // Get can be served from the cache.
            CacheRepository.Add(GetCacheKey_SingleSection(photoSection.OwnerUserID), photoSection, CachingExpirationTypes.UntilOneMinute);
        }

        /// <summary>
        /// Follows the same steps as Create with the Update action. The cache step uses
        /// AddOrReplace because an entry for this owner may already exist.
        /// </summary>
        public static void Update(PhotoSection photoSection)
        {
            photoSection.SectionName = HtmlScrubber.Clean(photoSection.SectionName, true, true);
            photoSection.Description = HtmlScrubber.Clean(photoSection.Description, true, true);

            if (SiteSettingsManager.GetSiteSettings().EnableCensorship)
            {
                photoSection.SectionName = Censors.CensorPost(photoSection.SectionName);
                photoSection.Description = Censors.CensorPost(photoSection.Description);
            }

            //raise the event
            PhotoEvents.BeforePhotoSectionChange(photoSection, ObjectState.Update);

            PhotoDataProvider.Instance().CreateUpdateSection(photoSection, DataProviderAction.Update);

            //raise the event
            PhotoEvents.AfterPhotoSectionChange(photoSection, ObjectState.Update);

            //also update the cache with the changed section
            CacheRepository.AddOrReplace(GetCacheKey_SingleSection(photoSection.OwnerUserID), photoSection, CachingExpirationTypes.UntilOneMinute);
        }

        public static void Delete(PhotoSection photoSection)
        {
            //raise the event
            PhotoEvents.BeforePhotoSectionChange(photoSection, ObjectState.Delete);

            // Removes the section row first, then the owner's attachments, both between the before
            // and after events.
            PhotoDataProvider.Instance().DeleteSection(photoSection.OwnerUserID);

            //deleted attachments
            PhotoAttachmentManager.Instance().DeleteAttachmentsByOwnerID(photoSection.OwnerUserID);

            //raise the event
            PhotoEvents.AfterPhotoSectionChange(photoSection, ObjectState.Delete);

            // MarkDeletion receives the section with IsDeletedInDataBase set. When Get finds such
            // an entry in the cache, it returns null without calling the provider.
            photoSection.IsDeletedInDataBase = true;

            CacheRepository.MarkDeletion(GetCacheKey_SingleSection(photoSection.OwnerUserID),
                photoSection, CachingExpirationTypes.UntilOneMinute);
        }

        public static PhotoSection Get(int ownerUserID, bool isRealTime)
        {
            //read in cache first
            string cacheKey = GetCacheKey_SingleSection(ownerUserID);

            PhotoSection photoSection = CacheRepository.Get(cacheKey, isRealTime) as PhotoSection;

            //actually read in data base
            if (photoSection == null)
            {
                // On a cache miss, the provider's result is cached for one minute before the
                // existence and deletion checks below.
                photoSection = PhotoDataProvider.Instance().GetSection(ownerUserID);

                CacheRepository.Add(cacheKey, photoSection, CachingExpirationTypes.UntilOneMinute);
            }

            //not exist
            return photoSection == null ? null
                //exsit but marked as deleted
                : (photoSection.IsDeletedInDataBase ? null
                //normal
                : photoSection);
        }

        #endregion        

        #region Template implements Section

        /// <summary>
        /// GetTopsSortBy and GetPagingsSortBy share the cached ID block for the sort order and
        /// resolve each ID through Get. A result can therefore hold fewer sections than topNumber
        /// or pageSize, while TotalRecords still reports ids.Count.
        /// </summary>
        public static IList<PhotoSection> GetTopsSortBy(PhotoSectionsSortBy sortBy, int topNumber)
        {
            BlockPagingID ids = GetIDsSortBy(sortBy);

            return PopulatePhotoSectionsFromIDs(ids.GetTopIDs(topNumber), false);
        }

        public static PagingDataSet<PhotoSection> GetPagingsSortBy(PhotoSectionsSortBy sortBy, int pageSize, int pageIndex)
        {
            BlockPagingID ids = GetIDsSortBy(sortBy);

            IList<PhotoSection> list = PopulatePhotoSectionsFromIDs(ids.GetPagingIDs(pageSize, pageIndex), false);

            return new PagingDataSet<PhotoSection>(list) { PageIndex = pageIndex, PageSize = pageSize, TotalRecords = ids.Count };
        }

        private static BlockPagingID GetIDsSortBy(PhotoSectionsSortBy sortBy)
        {
            // Keeps one cache entry per sort order; for example, value 2 gives the key
            // PhotoSectionIDsSortBy:2. The block lists only active sections that have content, is
            // capped at SecondaryMaxRecords and is kept for an hour.
            string cacheKey = string.Format("PhotoSectionIDsSortBy:{0}", (int)sortBy);

            BlockPagingID ids = CacheRepository.Get(cacheKey, false) as BlockPagingID;

            if (ids == null)
            {
                Application app = Applications.GetApplication(ApplicationIDs.Instance().Photo());

                ids = PhotoDataProvider.Instance().GetSectionIDsSortBy(sortBy,
                    PhotoConfiguration.Instance().SecondaryMaxRecords,
                    PhotoSectionActiveStatus.IsActive, true);

                CacheRepository.Add(cacheKey, ids, CachingExpirationTypes.UntilOneHour);
            }

            return ids;
        }

        /// <summary>
        /// Get friend recent photos and paging them.
        /// </summary>
        public static PagingDataSet<PhotoSection> GetFriendRecentPhotos(int userID,
            int pageIndex, int pageSize)
        {
            // The friends' ID block is cached per user, for example PhotoSections::MyFriend:42,
            // for two minutes. Paging then works on that block as in GetPagingsSortBy.
            string cacheKey = string.Format("PhotoSections::MyFriend:{0}", userID);
            BlockPagingID ids = CacheRepository.Get(cacheKey, false) as BlockPagingID;

            if (ids == null)
            {
                ids = PhotoDataProvider.Instance().GetSectionIDsOfFriends(userID);

                CacheRepository.Add(cacheKey, ids, CachingExpirationTypes.UntilTwoMinutes);
            }

            IList<PhotoSection> photoSectionList = PopulatePhotoSectionsFromIDs(ids.GetPagingIDs(pageSize, pageIndex), false);

            PagingDataSet<PhotoSection> result = new PagingDataSet<PhotoSection>(photoSectionList);

            result.PageIndex = pageIndex;
            result.PageSize = pageSize;
            result.TotalRecords = ids.Count;

            return result;
        }

        #endregion

        #region Utils

        /// <summary>
        /// Keeps the order of the given owner IDs and skips any ID for which Get returns null, so
        /// the list can be shorter than the input.
        /// </summary>
        private static IList<PhotoSection> PopulatePhotoSectionsFromIDs(List<int> ownerUserIDs, bool isRealTime)
        {
            IList<PhotoSection> returnList = new List<PhotoSection>();

            PhotoSection photoSection;
            foreach (int id in ownerUserIDs)
            {
                photoSection = Get(id, isRealTime);

                if (photoSection != null)
                    returnList.Add(photoSection);
            }

            return returnList;
        }

        /// <summary>
        /// Create, Update, Delete and Get all share this key shape; for example, owner 42 gives
        /// PhotoSection:42. Changing it in one place would leave those methods using different
        /// entries.
        /// </summary>
        private static string GetCacheKey_SingleSection(int ownerUserID)
        {
            return string.Format("PhotoSection:{0}", ownerUserID);
        }

        #endregion
    }
}
