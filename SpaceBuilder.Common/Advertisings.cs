/*
 * Manages advertisements and the positions they are shown in. It writes through
 * AdvertisingDataProvider and caches single advertisements, single positions and per-position
 * lists of advertisement IDs. Reads check the cache first, fall back to the provider and then
 * store what they loaded; entries flagged IsDeletedInDataBase come back as null. Writes go to the
 * database and then add, replace, mark or drop the matching cache entries, and the Channel area is
 * treated apart in several places. Position images go through ImageUtils with a size limit and
 * cropping, and are kept in one folder of a file store, named after the position code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Configuration.Provider;
using System.IO;
using SpaceBuilder.Menu;
using System.Runtime.CompilerServices;

using System.Drawing.Imaging;
using System.Linq;


namespace SpaceBuilder.Common
{
    public static class Advertisings
    {
        /// <summary>
        /// Name under which FileStorageProvider.Instance picks the store that holds position
        /// images.
        /// </summary>
        public static readonly string StorageProviderName = "AdvertisingStorage";
        /// <summary>
        /// Folder inside that store; every position image is written, read and deleted here.
        /// </summary>
        private static readonly string AdvertisingPositionPath = "AdvertisingPosition";
        /// <summary>
        /// Upper bound passed to the provider when it collects the IDs for paged advertisement
        /// lists.
        /// </summary>
        private static int MaxRecords = 100000;

        /// <summary>
        /// Only advertisements outside the Channel area are cached at creation; Channel ones enter
        /// the cache when the first GetAdvertising loads them. The key is built from AdvertisingID
        /// after the provider call.
        /// </summary>
        public static void CreateAdvertising(Advertising advertising)
        {
            AdvertisingDataProvider.Instance().CreateUpdateAdvertising(advertising, DataProviderAction.Create);

            if (advertising.PresentAreaID != PresentAreaIDs.Instance().Channel())
            {
                Caching.CacheRepository.Add(GetCacheKey_SingleAdvertisingThread(advertising.AdvertisingID), advertising, Caching.CachingExpirationTypes.UseAbsolute);
            }
        }

        /// <summary>
        /// Same area rule as creation, but AddOrReplace overwrites any entry an earlier read may
        /// have stored.
        /// </summary>
        public static void UpdateAdvertising(Advertising advertising)
        {
            AdvertisingDataProvider.Instance().CreateUpdateAdvertising(advertising, DataProviderAction.Update);

            if (advertising.PresentAreaID != PresentAreaIDs.Instance().Channel())
            {
                Caching.CacheRepository.AddOrReplace(GetCacheKey_SingleAdvertisingThread(advertising.AdvertisingID), advertising, Caching.CachingExpirationTypes.UseAbsolute);
            }
        }

        /// <summary>
        /// Each ID is looked up real-time first, so IDs already gone or marked deleted are skipped
        /// without a delete call. For areas other than Channel the cached object is kept but
        /// flagged deleted, so GetAdvertising returns null for it instead of reloading it; for
        /// Channel the cache is left as is. The area test uses the presentAreaID argument, not each
        /// advertisement's own area.
        /// </summary>
        public static void DeleteAdvertisings(int presentAreaID, int[] advertisingIDs)
        {
            AdvertisingDataProvider dataProvider = AdvertisingDataProvider.Instance();
            Advertising advertising = null;

            for (int i = 0; i < advertisingIDs.Length; i++)
            {
                advertising = Advertisings.GetAdvertising(advertisingIDs[i], true);
                if (advertising != null)
                {
                    dataProvider.DeleteAdvertising(advertisingIDs[i]);

                    if (presentAreaID != PresentAreaIDs.Instance().Channel())
                    {
                        advertising.IsDeletedInDataBase = true;
                        Caching.CacheRepository.MarkDeletion(GetCacheKey_SingleAdvertisingThread(advertising.AdvertisingID), advertising, Caching.CachingExpirationTypes.UseAbsolute);
                    }
                }
            }
        }

        /// <summary>
        /// On a cache miss the provider is asked with the same isRealTime flag, and the result is
        /// cached with the default absolute lifetime. An advertisement flagged IsDeletedInDataBase,
        /// as DeleteAdvertisings leaves it, comes back as null.
        /// </summary>
        public static Advertising GetAdvertising(int advertisingID, bool isRealTime)
        {
            string cachekey = GetCacheKey_SingleAdvertisingThread(advertisingID);

            Advertising advertising = Caching.CacheRepository.Get(cachekey, isRealTime) as Advertising;
            if (advertising == null)
            {
                advertising = AdvertisingDataProvider.Instance().GetAdvertising(isRealTime, advertisingID);
                Caching.CacheRepository.Add(cachekey, advertising, Caching.CachingExpirationTypes.UseAsAbsoluteDefaultTime);

            }

            return (advertising == null) ? null : advertising.IsDeletedInDataBase ? null : advertising;
        }

        /// <summary>
        /// The provider returns one page of IDs plus the total count. Each ID is then resolved
        /// through GetAdvertising without real-time reads, and those that come back null are
        /// dropped. A page can therefore hold fewer than pageSize items while TotalRecords still
        /// counts them.
        /// </summary>
        public static PagingDataSet<Advertising> GetAdvertisings(int pageSize, int pageIndex, int presentAreaID, int? ownerID)
        {
            BlockPagingID advertisingIDs = AdvertisingDataProvider.Instance().GetAdvertisingIDs(MaxRecords, pageSize, pageIndex, presentAreaID, ownerID);

            return new PagingDataSet<Advertising>(PopulateAdvertisingsFromIDs(advertisingIDs.GetAll(), false))
            {
                PageSize = pageSize,
                PageIndex = pageIndex,
                TotalRecords = advertisingIDs.TotalRecords
            };
        }
        #region AdvertisingPosition 相關程式碼

        /// <summary>
        /// Shortcut for the site-wide list: no owner, system advertisements included, cached reads
        /// allowed.
        /// </summary>
        public static IList<Advertising> GetAdvertisingsOfPosition(string positionCode)
        {
            return GetAdvertisingsOfPosition(positionCode, null, true, false);
        }
        /// <summary>
        /// The cache holds only the list of IDs, keyed by position, owner and includeSystem. Each
        /// advertisement is then fetched through its own cache entry, so an ID whose advertisement
        /// is missing or deleted is left out of the result.
        /// </summary>
        public static IList<Advertising> GetAdvertisingsOfPosition(string positionCode, int? ownerID, bool includeSystem, bool isRealTime)
        {
            string cacheKey = Advertisings.GetCacheKey_AdvertisingsOfPosition(positionCode, ownerID, includeSystem);

            List<int> advertisingIDs = Caching.CacheRepository.Get(cacheKey, isRealTime) as List<int>;
            if (advertisingIDs == null)
            {
                advertisingIDs = AdvertisingDataProvider.Instance().GetAdvertisings(isRealTime, positionCode, ownerID, includeSystem);

                Caching.CacheRepository.Add(cacheKey, advertisingIDs, Caching.CachingExpirationTypes.UseAbsolute);
            }
            return PopulateAdvertisingsFromIDs(advertisingIDs, isRealTime);
        }

        public static List<AdvertisingPosition> GetPositionsOfAdvertising(int advertisingID)
        {
            return AdvertisingDataProvider.Instance().GetPositionsOfAdvertising(advertisingID);
        }

        /// <summary>
        /// The database is always written. The cache patch below only appends the ID to already
        /// cached, non-empty lists of Channel-area positions; the cached lists of the positions the
        /// advertisement leaves are dropped, so their next read loads them without it.
        /// </summary>
        public static void UpdatePositionsOfAdvertising(int advertisingID, List<string> positionCodes)
        {
            // The old positions are read before the database update, so the ones the advertisement
            // leaves can be found afterwards.
            List<AdvertisingPosition> oldPositions = GetPositionsOfAdvertising(advertisingID);
            AdvertisingDataProvider.Instance().UpdatePositionsOfAdvertising(advertisingID, positionCodes);
            // When positionCodes is null every old position counts as left. Only the list key with
            // no owner and includeSystem equal to the position's AllowSystem is removed.
            foreach (AdvertisingPosition oldPosition in oldPositions)
                if (positionCodes == null || !positionCodes.Contains(oldPosition.PositionCode))
                    Caching.CacheRepository.Remove(GetCacheKey_AdvertisingsOfPosition(oldPosition.PositionCode, null, oldPosition.AllowSystem));

            if (positionCodes != null && positionCodes.Count > 0)
            {
                // The advertisement is read real-time so its OwnerID is current when the owner is
                // chosen below.
                Advertising advertising = Advertisings.GetAdvertising(advertisingID, true);
                if (advertising != null)
                {
                    //把AdvertisingID加到每個cache key, 若今天Cache是由DB載入的會是完整的List, 若不是, by pass 到DB 重取
                    foreach (string positionCode in positionCodes)
                    {
                        AdvertisingPosition position = GetAdvertisingPosition(positionCode, true);

                        if (position != null)
                        {
                            int? ownerID = null;
                            // Outside the Channel area the list is per owner, so ownerID is set
                            // and the check below skips the patch; those cached lists are not
                            // changed here.
                            if (position.PresentAreaID != PresentAreaIDs.Instance().Channel()) ownerID = advertising.OwnerID;

                            if (!ownerID.HasValue)
                            {
                                string cacheKey = GetCacheKey_AdvertisingsOfPosition(positionCode, ownerID, position.AllowSystem);
                                List<int> advertisingIDs = Caching.CacheRepository.Get(cacheKey, true) as List<int>;
                                // Worked case: a cached list [4, 7] for a Channel position with
                                // advertisingID 9 becomes [4, 7, 9]; a list already holding 9 is
                                // written back unchanged.
                                if (advertisingIDs != null && advertisingIDs.Count > 0)
                                {
                                    if (!advertisingIDs.Contains(advertisingID)) advertisingIDs.Add(advertisingID);
                                    Caching.CacheRepository.AddOrReplace(cacheKey, advertisingIDs, Caching.CachingExpirationTypes.UseAbsolute);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the new positions only; no cached list or advertisement entry is touched here.
        /// </summary>
        public static void UpdatePositionsOfAdvertisingForAdmin(int advertisingID, List<string> positionCodes)
        {
            AdvertisingDataProvider.Instance().UpdatePositionsOfAdvertising(advertisingID, positionCodes);
        }

        /// <summary>
        /// Database only; cached per-position lists that hold this ID are not removed here.
        /// </summary>
        public static void DeletePositionsOfAdvertising(int advertisingID)
        {
            AdvertisingDataProvider.Instance().DeletePositionsOfAdvertising(advertisingID);
        }

        /// <summary>
        /// A non-empty image stream is resized to the site's maximum position image size with
        /// cropping. It is stored as the position code plus the extension HandleImage reports, and
        /// that name becomes ImageUrl before the row is created. Worked name: code "Top" with
        /// extension ".jpg" gives "Top.jpg", and a later upload with the same code and extension
        /// overwrites it. ImageUrl is set here even when HandleImage returns no stream.
        /// </summary>
        public static void CreateAdvertisingPosition(AdvertisingPosition advertisingposition, Stream contentStream)
        {
            // A null or empty stream skips image handling, and the position keeps whatever
            // ImageUrl it carries.
            if (contentStream != null && contentStream.Length > 0)
            {
                SPBConfig config = SPBConfig.Instance();
                ImageFormat defaultEncodeFormat = ImageFormat.Jpeg;
                string outputFileExtension;

                SiteSettings siteSettings = SiteSettingsManager.GetSiteSettings();
                ImageSettings settings = new ImageSettings(siteSettings.AdvertisingPositionImageMaxWidth, siteSettings.AdvertisingPositionImageMaxHeight, true);
                settings.EnabledCrop = true;

                Stream outputStream = ImageUtils.HandleImage(contentStream, settings, out outputFileExtension);

                string fileName = string.Format("{0}{1}", advertisingposition.PositionCode, outputFileExtension);
                //Save image
                if (outputStream != null)
                {
                    FileStorageProvider.Instance(StorageProviderName).AddOrUpdateFile(AdvertisingPositionPath, fileName, outputStream);

                    outputStream.Close();
                    outputStream.Dispose();
                }

                //Save Advertisingposition abstract
                advertisingposition.ImageUrl = fileName;
            }
            AdvertisingDataProvider.Instance().CreateUpdateAdvertisingPosition(advertisingposition, DataProviderAction.Create);
        }

        /// <summary>
        /// Image handling matches creation, except that ImageUrl changes only when a stream came
        /// back and was stored. The cached position is dropped after the write so the next
        /// GetAdvertisingPosition reloads it.
        /// </summary>
        public static void UpdateAdvertisingPosition(AdvertisingPosition advertisingposition, Stream contentStream)
        {
            if (contentStream != null && contentStream.Length > 0)
            {
                SPBConfig config = SPBConfig.Instance();
                ImageFormat defaultEncodeFormat = ImageFormat.Jpeg;
                string outputFileExtension;

                SiteSettings siteSettings = SiteSettingsManager.GetSiteSettings();
                ImageSettings settings = new ImageSettings(siteSettings.AdvertisingPositionImageMaxWidth, siteSettings.AdvertisingPositionImageMaxHeight, true);
                settings.EnabledCrop = true;

                Stream outputStream = ImageUtils.HandleImage(contentStream, settings, out outputFileExtension);

                string fileName = string.Format("{0}{1}", advertisingposition.PositionCode, outputFileExtension);
                //Save image
                if (outputStream != null)
                {
                    FileStorageProvider.Instance(StorageProviderName).AddOrUpdateFile(AdvertisingPositionPath, fileName, outputStream);

                    outputStream.Close();
                    outputStream.Dispose();

                    //Save Advertisingposition abstract
                    advertisingposition.ImageUrl = fileName;
                }
            }
            AdvertisingDataProvider dataProvider = AdvertisingDataProvider.Instance();
            dataProvider.CreateUpdateAdvertisingPosition(advertisingposition, DataProviderAction.Update);
            Caching.CacheRepository.Remove(GetCacheKey_SingleAdvertisingPositionThread(advertisingposition.PositionCode));
        }

        /// <summary>
        /// Codes that no longer resolve are skipped. For each existing position the row goes first,
        /// then its cache entry, then its image file if it has one.
        /// </summary>
        public static void DeleteAdvertisingPositions(List<string> positionCodes)
        {
            AdvertisingDataProvider dataProvider = AdvertisingDataProvider.Instance();

            foreach (string positionCode in positionCodes)
            {
                AdvertisingPosition position = GetAdvertisingPosition(positionCode, true);
                if (position != null)
                {
                    dataProvider.DeleteAdvertisingPosition(positionCode);
                    Caching.CacheRepository.Remove(GetCacheKey_SingleAdvertisingPositionThread(positionCode));

                    if (!string.IsNullOrEmpty(position.ImageUrl)) FileStorageProvider.Instance(StorageProviderName).Delete(AdvertisingPositionPath, position.ImageUrl);
                }
            }
        }

        /// <summary>
        /// The cache may be bypassed with isRealTime, but the provider is always called with false,
        /// and the result is kept with a sliding lifetime. A position flagged IsDeletedInDataBase
        /// is returned as null.
        /// </summary>
        public static AdvertisingPosition GetAdvertisingPosition(string positionCode, bool isRealTime)
        {
            string cachekey = GetCacheKey_SingleAdvertisingPositionThread(positionCode);

            AdvertisingPosition position = Caching.CacheRepository.Get(cachekey, isRealTime) as AdvertisingPosition;
            if (position == null)
            {
                position = AdvertisingDataProvider.Instance().GetAdvertisingPosition(false, positionCode);
                Caching.CacheRepository.Add(cachekey, position, Caching.CachingExpirationTypes.UseSliding);
            }

            return (position == null) ? null : position.IsDeletedInDataBase ? null : position;
        }

        /// <summary>
        /// Reads straight from the provider with true and never uses or fills the cache.
        /// </summary>
        public static AdvertisingPosition GetAdvertisingPositionForAdmin(string positionCode)
        {
            return AdvertisingDataProvider.Instance().GetAdvertisingPosition(true, positionCode);
        }

        /// <summary>
        /// Codes come from the provider with no area and the given allowSystem filter; each is then
        /// loaded with GetAdvertisingPositionForAdmin.
        /// </summary>
        public static List<AdvertisingPosition> GetAdvertisingPositions(bool? allowSystem)
        {
            List<string> positionCodes = AdvertisingDataProvider.Instance().GetAdvertisingPositionCodes(null, allowSystem);
            return PopulateAdvertisingPositionsFromCodes(positionCodes);
        }

        /// <summary>
        /// Returns null when the position cannot be found; otherwise the store is asked for the
        /// file named by ImageUrl.
        /// </summary>
        public static IFile GetAdvertisingPositionPhoto(string positionCode)
        {
            AdvertisingPosition position = GetAdvertisingPosition(positionCode, false);
            if (position == null) return null;
            string fileName = position.ImageUrl;

            return FileStorageProvider.Instance(StorageProviderName).GetFile(AdvertisingPositionPath, fileName);
        }

        /// <summary>
        /// Same as the allowSystem overload, but filtered by area only.
        /// </summary>
        public static List<AdvertisingPosition> GetAdvertisingPositions(int presentAreaID)
        {
            List<string> positionCodes = AdvertisingDataProvider.Instance().GetAdvertisingPositionCodes(presentAreaID, null);
            return PopulateAdvertisingPositionsFromCodes(positionCodes);
        }

        /// <summary>
        /// Distinct widths over every position, in the order first met; positions with widths [300,
        /// 160, 300] give [300, 160].
        /// </summary>
        public static List<int> GetAdvertisingPositionWidths()
        {
            List<AdvertisingPosition> positions = GetAdvertisingPositions(null);
            List<int> widths = new List<int>();
            foreach (AdvertisingPosition position in positions)
            {
                if (!widths.Contains(position.Width)) widths.Add(position.Width);
            }
            return widths;
        }

        /// <summary>
        /// Each code costs one provider read, since GetAdvertisingPositionForAdmin skips the cache;
        /// codes that load as null are left out.
        /// </summary>
        private static List<AdvertisingPosition> PopulateAdvertisingPositionsFromCodes(List<string> positionCodes)
        {
            List<AdvertisingPosition> positions = new List<AdvertisingPosition>();

            foreach (string positionCode in positionCodes)
            {
                AdvertisingPosition position = GetAdvertisingPositionForAdmin(positionCode);
                if (position != null)
                    positions.Add(position);
            }
            return positions;
        }
        #endregion

        /// <summary>
        /// Keeps the order of the IDs and drops any that GetAdvertising returns as null.
        /// </summary>
        private static IList<Advertising> PopulateAdvertisingsFromIDs(List<int> advertisingIDs, bool isRealTime)
        {
            IList<Advertising> advertisings = new List<Advertising>();
            foreach (int advertisingID in advertisingIDs)
            {
                Advertising advertising = GetAdvertising(advertisingID, isRealTime);
                if (advertising != null)
                    advertisings.Add(advertising);
            }

            return advertisings;
        }

        #region cache keys
        private static string GetCacheKey_SingleAdvertisingThread(int AdvertisingID)
        {
            return "Advertising:AID:" + AdvertisingID;
        }
        private static string GetCacheKey_SingleAdvertisingPositionThread(string positionCode)
        {
            return "AdvertisingPosition:PCode:" + positionCode;
        }
        /// <summary>
        /// A null ownerID prints as nothing, so code "Top", no owner and includeSystem true give
        /// "AdvertisingsOfPosition::P:Top-O:-I:True". Readers and removals must build the same
        /// three values to hit one entry.
        /// </summary>
        private static string GetCacheKey_AdvertisingsOfPosition(string positionCode, int? ownerID, bool? includeSystem)
        {
            return string.Format("AdvertisingsOfPosition::P:{0}-O:{1}-I:{2}", positionCode, ownerID.ToString(), includeSystem.ToString());
        }
        #endregion

    }
}
