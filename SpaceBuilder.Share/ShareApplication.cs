/*
 * Connects the share feature to the application install, uninstall and item-count lifecycle.
 * Installing does nothing. Uninstalling and counting act only in the user domain present area:
 * uninstalling calls UserShareThreads.DeleteUser for the owner, and the count comes from the
 * owner's block of thread IDs, read from the cache or loaded from the data provider and then
 * cached.
 */
using SpaceBuilder.Caching;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Share
{
    /// <summary>
    /// 表示资源分享应用程序的类。
    /// </summary>
    public class ShareApplication : Application
    {
        /// <summary>
        /// 在指定的存在域中安装当前应用程序。
        /// </summary>
        /// <param name="presentAreaID">存在域的编号。</param>
        /// <param name="ownerID">所有者的用户编号。</param>
        public override void InstallApplication(int presentAreaID, int ownerID)
        {
        }

        /// <summary>
        /// 在指定的存在域中卸载当前应用程序
        /// </summary>
        /// <param name="presentAreaID">存在域的编号。</param>
        /// <param name="ownerID">所有者的用户编号。</param>
        public override void UnInstallApplication(int presentAreaID, int ownerID)
        {
            // Any other present area falls through with no action.
            if (presentAreaID == PresentAreaIDs.Instance().UserDomain())
            {
                UserShareThreads.DeleteUser(ownerID);
            }
        }

        /// <summary>
        /// 获取当前应用程序中指定所有者所拥有的条目总数。
        /// </summary>
        /// <param name="presentAreaID">存在域的编号。</param>
        /// <param name="ownerID">所有者的用户编号。</param>
        /// <returns>返回当前应用程序中指定所有者所拥有的条目总数。</returns>
        public override int GetItemCountValue(int presentAreaID, int ownerID)
        {
            // Stays null for every area other than the user domain, which makes the method return
            // 0.
            BlockPagingID blockPagingID = null;

            if (presentAreaID == PresentAreaIDs.Instance().UserDomain())
            {
                // The key is built from the same owner and filter arguments (two nulls and an
                // empty string) that the provider query below receives, so the cached block
                // corresponds to that query.
                string key = UserShareThreads.GetCacheKey_MyUserShareThreadIDs(ownerID, null, null, string.Empty);

                blockPagingID = CacheRepository.Get(key, true) as BlockPagingID;

                // On a cache miss the IDs are loaded from the data provider and stored under the
                // same key, so later calls read the cache until the entry expires.
                if (blockPagingID == null)
                {
                    blockPagingID = ShareDataProvider.Instance().GetUserThreadIDs(ownerID, null, null, string.Empty, null, null, true, ValueHelper.GetSqlMaxInt(), ValueHelper.GetSqlMaxInt(), 1);

                    CacheRepository.Add(key, blockPagingID, CachingExpirationTypes.UsualSingleObject);
                }
            }

            // Only TotalRecords is read; a null block, from a non-user area or a null provider
            // result, counts as 0.
            return (blockPagingID == null ? 0 : blockPagingID.TotalRecords);
        }
    }
}
