/*
 * Keeps one category manager per application ID and serves that application's site categories as a
 * flat list in tree order, built from the data provider and held in the cache. Reads go through
 * GetAll or GetAll<T>, which load on a miss and let Organize link each category into its parent's
 * Childs. Create, Update, Delete, Merge and Move write to the data provider first, then patch the
 * cached untyped list where it exists, mostly by re-running Organize on it. Each of those writes
 * also bumps writeCount, which moves every typed tree to a fresh cache key. Per-category name
 * strings are cached on their own keys.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SpaceBuilder.Caching;


namespace SpaceBuilder.Common
{
    public partial class SiteCategories
    {
        /// <summary>
        /// Taken from the provider's singleton once, in the constructor, and used for every read
        /// and write of this application.
        /// </summary>
        private SiteCategoryDataProvider dataProvider;
        private int applicationID;

        /// <summary>
        /// One untyped cache entry per application, shared by the reads and patched by every write
        /// method.
        /// </summary>
        protected string CacheKeyPattern_SiteCategory_All
        {
            get { return ApplicationID + "_SiteCategories"; }
        }

        /// <summary>
        /// The key for one typed tree, suffixed with the type name so that each type gets its own
        /// entry, and with the count of writes, so that a write leaves no typed tree to be read.
        /// </summary>
        protected string GetCacheKey_AllSiteCategory(string type)
        {
            return ApplicationID + "_SiteCategories_" + type + "_" + writeCount;
        }

        /// <summary>
        /// Bumped with Interlocked once per completed write: each Create, Update and Merge or Move
        /// where both categories are found, and Delete only when the category exists.
        /// </summary>
        private int writeCount;

        public int ApplicationID
        {
            get { return applicationID; }
        }

        /// <summary>
        /// Maps application ID to its manager; Instance replaces the whole dictionary on each
        /// addition rather than adding to it.
        /// </summary>
        private static volatile Dictionary<int, SiteCategories> siteCategoryManagers = new Dictionary<int, SiteCategories>();
        private static object lockObject = new object();

        public static SiteCategories Instance(int applicationID)
        {
            // Fast path with no lock for managers already published.
            if (siteCategoryManagers.ContainsKey(applicationID))
            {
                return siteCategoryManagers[applicationID];
            }

            lock (lockObject)
            {
                // Checked again under the lock because another thread may have added this ID while
                // this one waited.
                if (siteCategoryManagers.ContainsKey(applicationID))
                    return siteCategoryManagers[applicationID];
                SiteCategories siteCategoryManager = new SiteCategories(applicationID);
                // A new dictionary is published whole, so the check before the lock never reads
                // one that is being written.
                siteCategoryManagers = new Dictionary<int, SiteCategories>(siteCategoryManagers) { { applicationID, siteCategoryManager } };
                return siteCategoryManager;
            }
        }

        /// <summary>
        /// Private, so managers come only from Instance, one per application ID.
        /// </summary>
        private SiteCategories(int applicationID)
        {
            this.applicationID = applicationID;
            dataProvider = SiteCategoryDataProvider.Instance();
        }

        public SiteCategory Create(SiteCategory siteCategory)
        {
            // The data store is written before the cache, so a failing provider call throws before
            // any cached state changes.
            dataProvider.CreateUpdate(siteCategory, DataProviderAction.Create);
            Interlocked.Increment(ref writeCount);

            string siteCategoriesCacheKeyOfMenu = CacheKeyPattern_SiteCategory_All;

            List<SiteCategory> siteCategories = CacheRepository.Get(siteCategoriesCacheKeyOfMenu, true) as List<SiteCategory>;

            // With no cached list nothing is patched; the next GetAll loads the new category from
            // the provider.
            if (siteCategories != null)
            {
                var parentSiteCategory = Get(siteCategory.ParentID, true);
                if(parentSiteCategory != null)
                {
                    // The new category is placed one level below its parent; with no parent found
                    // its Depth is left as given.
                    siteCategory.Depth = parentSiteCategory.Depth + 1;
                    parentSiteCategory.ChildCount += 1;
                }
                siteCategories.Add(siteCategory);
                // Taken after the new category is added so Organize's depth array also covers the
                // new depth, e.g. parent at depth 2 gives a child at 3 and maxDepth 3.
                int maxDepth = siteCategories.Select(n => n.Depth).ToList().Max();
                // Organize links the new category into its parent's Childs; its duplicate check
                // keeps categories that are already linked from being added twice.
                CacheRepository.AddOrReplace(siteCategoriesCacheKeyOfMenu, Organize(siteCategories, maxDepth), CachingExpirationTypes.UntilChanged);
            }
            return siteCategory;
        }

        public SiteCategory Update(SiteCategory siteCategory)
        {
            dataProvider.CreateUpdate(siteCategory, DataProviderAction.Update);
            Interlocked.Increment(ref writeCount);

            // Listeners are raised after the data write and before the cache is patched.
            ServiceEvents.AfterSiteCategoryChange(siteCategory, ApplicationID, ObjectState.Update);

            string siteCategoriesCacheKeyOfMenu = CacheKeyPattern_SiteCategory_All;

            List<SiteCategory> siteCategories = CacheRepository.Get(siteCategoriesCacheKeyOfMenu, true) as List<SiteCategory>;

            SiteCategory parentSiteCategory = new SiteCategory();

            if (siteCategories != null)
            {
                if (siteCategory.ParentID > 0)
                {
                    parentSiteCategory = Get(siteCategory.ParentID, true);

                    siteCategory.Depth = parentSiteCategory.Depth + 1;

                    // The stored child is swapped for the passed object so that tree walks reach
                    // the updated instance.
                    int childIndex = parentSiteCategory.Childs.FindIndex(n => n.CategoryID == siteCategory.CategoryID);
                    if (childIndex >= 0)
                        parentSiteCategory.Childs[childIndex] = siteCategory;
                }
                int maxDepth = 0;
                if (siteCategories.Count > 0)
                    maxDepth = siteCategories.Select(n => n.Depth).ToList().Max();
                // The old entry is dropped and the passed object added, so the flat list holds
                // exactly one entry for this ID.
                siteCategories.RemoveAll(n => n.CategoryID == siteCategory.CategoryID);
                siteCategories.Add(siteCategory);
                CacheRepository.AddOrReplace(siteCategoriesCacheKeyOfMenu, Organize(siteCategories, maxDepth), CachingExpirationTypes.UntilChanged);
            }
            return siteCategory;
        }

        public void Delete(int categoryID)
        {
            // Read with isRealTime true so the lookup sees the current cache, and so the
            // descendants can be gathered before the data is deleted.
            var siteCategory = Get(categoryID, true);
            if (siteCategory != null)
            {
                var childsSiteCategories = GetAllChilds(categoryID, true);
                List<int> childCategoryIDs = new List<int>();
                foreach (SiteCategory n in childsSiteCategories)
                {
                    childCategoryIDs.Add(n.CategoryID);
                }
                // The descendant IDs go with the category so the provider can remove the whole
                // subtree.
                dataProvider.Delete(categoryID, childCategoryIDs);
                Interlocked.Increment(ref writeCount);
            }


            string siteCategoriesCacheKeyOfMenu = CacheKeyPattern_SiteCategory_All;
            List<SiteCategory> siteCategories = CacheRepository.Get(siteCategoriesCacheKeyOfMenu, true) as List<SiteCategory>;
            if (siteCategories != null && siteCategory != null)
            {
                SiteCategory parentSiteCategory = Get(siteCategory.ParentID, true);
                if (parentSiteCategory != null)
                {
                    parentSiteCategory.Childs.RemoveAll(n => n.CategoryID == siteCategory.CategoryID);
                    // Kept from going below zero.
                    if (parentSiteCategory.ChildCount > 0)
                        parentSiteCategory.ChildCount -= 1;
                }
                // Removes the category and all its descendants from the cached list in place,
                // without storing the list again.
                List<SiteCategory> deletedChilds = GetAllChilds(siteCategory.CategoryID, true);
                siteCategories.RemoveAll(n => n.CategoryID == siteCategory.CategoryID || deletedChilds.Contains(n));
            }
        }

        public void Merge(int fromCategoryID, int toCategoryID)
        {
            // Both categories must exist and not be flagged deleted, or the merge does nothing.
            SiteCategory fromCategory = Get(fromCategoryID, true);
            if (fromCategory == null) return;
            SiteCategory toCategory = Get(toCategoryID, true);
            if (toCategory == null) return;

            ServiceEvents.BeforeSiteCategoryMerge(fromCategory, toCategory);

            // Only the direct children move; each is re-depthed with its subtree, and that depth
            // is written to the data store, before the provider merge runs.
            foreach (SiteCategory n in fromCategory.Childs)
            {
                n.Depth = toCategory.Depth + 1;
                n.ParentID = toCategory.CategoryID;
                RecursiveUpdateSiteCategoryDepth(n);

                toCategory.Childs.Add(n);
                // Example: a moved child with CumulateItemCount 5 raises the target's count by 5.
                toCategory.CumulateItemCount += n.CumulateItemCount;
            }

            dataProvider.Merge(fromCategoryID, toCategoryID);
            Interlocked.Increment(ref writeCount);

            string siteCategoriesCacheKeyOfMenu = CacheKeyPattern_SiteCategory_All;
            List<SiteCategory> siteCategories = CacheRepository.Get(siteCategoriesCacheKeyOfMenu, true) as List<SiteCategory>;
            if (siteCategories != null)
            {
                SiteCategory parentSiteCategory = Get(fromCategory.ParentID, true);
                if (parentSiteCategory != null)
                {
                    parentSiteCategory.Childs.RemoveAll(n => n.CategoryID == fromCategory.CategoryID);
                    if (parentSiteCategory.ChildCount > 0)
                        parentSiteCategory.ChildCount -= 1;
                }
                toCategory.ChildCount += fromCategory.ChildCount;
                // The merged category and its direct children leave the flat list; the children
                // come back in Organize's output through toCategory.Childs, because its walk
                // follows Childs rather than the list.
                siteCategories.RemoveAll(n => n.CategoryID == fromCategory.CategoryID || n.ParentID == fromCategory.CategoryID);
                var maxDepth = siteCategories.Select(n => n.Depth).ToList().Max();
                CacheRepository.AddOrReplace(siteCategoriesCacheKeyOfMenu, Organize(siteCategories, maxDepth), CachingExpirationTypes.UntilChanged);
            }
        }

        public void Move(int fromCategoryID, int toCategoryID)
        {
            SiteCategory fromCategory = Get(fromCategoryID, true);
            // Moving under ID 0 (the root level) is refused, as is a move from a missing category.
            if (fromCategory == null || toCategoryID == 0) return;
            SiteCategory toCategory = Get(toCategoryID, true);
            if (toCategory == null) return;

            // The new depth and the depths of the whole subtree are written to the data store
            // before the event and the provider move.
            fromCategory.Depth = toCategory.Depth + 1;
            RecursiveUpdateSiteCategoryDepth(fromCategory);

            ServiceEvents.BeforeSiteCategoryMove(fromCategory, toCategory);

            dataProvider.Move(fromCategoryID, toCategoryID);
            Interlocked.Increment(ref writeCount);
            string siteCategoriesCacheKeyOfMenu = CacheKeyPattern_SiteCategory_All;
            List<SiteCategory> siteCategories = CacheRepository.Get(siteCategoriesCacheKeyOfMenu, true) as List<SiteCategory>;
            if (siteCategories != null)
            {
                // The moved category's direct children leave the flat list; Organize's walk puts
                // them back through fromCategory.Childs.
                siteCategories.RemoveAll(n => n.ParentID == fromCategory.CategoryID);
                if (fromCategory.ParentID > 0)
                {
                    var parentSiteCategory = Get(fromCategory.ParentID, true);
                    parentSiteCategory.Childs.RemoveAll(n => n.CategoryID == fromCategory.CategoryID);
                    parentSiteCategory.ChildCount -= 1;
                }
                toCategory.CumulateItemCount += fromCategory.CumulateItemCount;
                toCategory.ChildCount += 1;
                // Set before Organize so it links the moved category under its new parent at the
                // new depth.
                fromCategory.ParentID = toCategory.CategoryID;
                // Max throws if the list is empty; here it still holds at least fromCategory.
                var maxDepth = siteCategories.Select(n => n.Depth).ToList().Max();
                CacheRepository.AddOrReplace(siteCategoriesCacheKeyOfMenu, Organize(siteCategories, maxDepth), CachingExpirationTypes.UntilChanged);
            }
        }

        /// <summary>
        /// Writes this node's depth to the data store, then sets each child to one level deeper and
        /// recurses, e.g. a node at depth 2 gives children 3 and grandchildren 4.
        /// </summary>
        private void RecursiveUpdateSiteCategoryDepth(SiteCategory parentCategory)
        {
            dataProvider.UpdateSiteCategoryDepth(parentCategory.CategoryID, parentCategory.Depth);
            // A node whose ChildCount is zero has its Childs skipped, even if the list is not
            // empty.
            if (parentCategory.ChildCount > 0)
            {
                foreach (SiteCategory n in parentCategory.Childs)
                {
                    n.Depth = parentCategory.Depth + 1;
                    RecursiveUpdateSiteCategoryDepth(n);
                }
            }
        }

        public SiteCategory Get(int categoryID, bool isRealTime)
        {
            List<SiteCategory> allSiteCategories = GetAll(isRealTime);
            var siteCategory = allSiteCategories.Find(n => n.CategoryID == categoryID);
            // Null when the ID is not found and also when the category is flagged as deleted in
            // the database.
            return siteCategory == null ? null : siteCategory.IsDeletedInDataBase ? null : siteCategory;
        }

        public T Get<T>(int categoryID, bool isRealTime)
            where T : SiteCategory, new()
        {
            var allSiteCategories = GetAll<T>(isRealTime);
            var siteCategory = allSiteCategories.Find(n => n.CategoryID == categoryID);
            // Same as the untyped Get, but searches the tree cached for type T.
            return siteCategory == null ? null : siteCategory.IsDeletedInDataBase ? null : siteCategory;
        }

        public List<SiteCategory> GetAllChilds(int parentCategoryID, bool isRealTime)
        {
            var parentCategory = Get(parentCategoryID, isRealTime);
            // Null for a missing or deleted parent, as opposed to an empty list for a parent with
            // no children.
            if (parentCategory == null) return null;
            List<SiteCategory> result = new List<SiteCategory>();

            if (parentCategory != null)
                RecursiveGetAllSiteCategories(parentCategory, ref result);
            return result;
        }

        public List<T> GetAllChilds<T>(int parentCategoryID, bool isRealTime)
            where T : SiteCategory, new()
        {
            var parentCategory = Get<T>(parentCategoryID, isRealTime);
            if (parentCategory == null) return null;
            List<T> result = new List<T>();

            if (parentCategory != null)
                RecursiveGetAllSiteCategories<T>(parentCategory, ref result);
            return result;
        }

        public List<SiteCategory> GetRoots(bool isRealTime)
        {
            var allSiteCategories = GetAll(isRealTime);
            if (allSiteCategories == null)
            {
                return null;
            }
            else
            {
                List<SiteCategory> result = new List<SiteCategory>();

                foreach (SiteCategory n in allSiteCategories)
                {
                    // Roots are recognised by ParentID 0 alone, not by Depth.
                    if (n.ParentID == 0)
                        result.Add(n);
                }
                return result;
            }
        }

        public List<T> GetRoots<T>(bool isRealTime)
            where T : SiteCategory, new()
        {
            var allSiteCategories = GetAll<T>(isRealTime);
            if (allSiteCategories == null)
            {
                return null;
            }
            else
            {
                List<T> result = new List<T>();

                foreach (T n in allSiteCategories)
                {
                    if (n.ParentID == 0)
                        result.Add(n);
                }
                return result;
            }
        }

        public List<SiteCategory> GetAll(bool isRealTime)
        {
            List<SiteCategory> siteCategories = null;

            string siteCategoriesCacheKey = CacheKeyPattern_SiteCategory_All;

            // isRealTime is passed through to both the cache read and the provider load.
            siteCategories = CacheRepository.Get(siteCategoriesCacheKey, isRealTime) as List<SiteCategory>;
            if (siteCategories == null)
            {
                int maxDepth;
                // The provider also reports the greatest depth, which sizes Organize's depth
                // array.
                List<SiteCategory> allSiteCategories = dataProvider.GetSiteCategories(isRealTime, ApplicationID, out maxDepth);

                siteCategories = Organize(allSiteCategories, maxDepth);

                // Loaded entries are stored with Default expiration, while write methods store the
                // patched list with UntilChanged.
                CacheRepository.Add(siteCategoriesCacheKey, siteCategories, CachingExpirationTypes.Default);
            }

            return siteCategories;
        }

        public List<T> GetAll<T>(bool isRealTime)
            where T : SiteCategory, new()
        {
            List<T> siteCategories = null;

            // Each type T has its own cache entry, separate from the untyped list that the write
            // methods patch; a write moves it to a new key.
            string siteCategoriesCacheKey = GetCacheKey_AllSiteCategory(typeof(T).FullName);

            siteCategories = CacheRepository.Get(siteCategoriesCacheKey, isRealTime) as List<T>;
            if (siteCategories == null)
            {
                int maxDepth;
                List<T> allSiteCategories = dataProvider.GetSiteCategories<T>(isRealTime, ApplicationID, out maxDepth);

                // Typed lists use the generic Organize, which is not shown here.
                siteCategories = Organize<T>(allSiteCategories, maxDepth);

                CacheRepository.Add(siteCategoriesCacheKey, siteCategories, CachingExpirationTypes.Default);
            }

            return siteCategories;
        }

        /// <summary>
        /// Links each category into its parent's Childs, deepest level first, and returns the roots
        /// and their subtrees in pre-order with siblings sorted by DisplayOrder. Every Depth must
        /// lie within 0..maxDepth or the array index throws. Example: A (id 1, depth 0), B (id 2,
        /// depth 1, parent 1), C (id 3, depth 2, parent 2) with maxDepth 2: i=2 adds C to B.Childs,
        /// i=1 adds B to A.Childs, and the output is A, B, C.
        /// </summary>
        private static List<SiteCategory> Organize(List<SiteCategory> allSiteCategories, int maxDepth)
        {
            // height of tree + 1
            SynchronizedDictionary<int, SiteCategory>[] categoriesByDepth = new SynchronizedDictionary<int, SiteCategory>[maxDepth + 1];
            // k: categoryID, v: SiteCategory
            for (int i = 0; i <= maxDepth; i++)
            {
                categoriesByDepth[i] = new SynchronizedDictionary<int, SiteCategory>();
            }

            foreach (SiteCategory n in allSiteCategories)
            {
                categoriesByDepth[n.Depth][n.CategoryID] = n;
            }

            for (int i = maxDepth; i > 0; i--)
            {
                foreach (KeyValuePair<int, SiteCategory> pair in categoriesByDepth[i])
                {
                    SiteCategory childSiteCategory = pair.Value;
                    // A category whose parent is not exactly one level up is skipped, and since
                    // only depth-0 roots are walked it is left out of the output.
                    if (!categoriesByDepth[i - 1].ContainsKey(pair.Value.ParentID))
                        continue;

                    SiteCategory parentSiteCategory = categoriesByDepth[i - 1][pair.Value.ParentID];
                    // Organize runs again on lists whose Childs are already filled, so a child
                    // already present is neither added again nor counted twice.
                    if (parentSiteCategory.Childs.Where(n => n.CategoryID == pair.Key).Count() > 0)
                        continue;
                    parentSiteCategory.Childs.Add(childSiteCategory);
                    // Counts roll upward: a child's total is complete before its parent reads it,
                    // because deeper levels are processed first.
                    parentSiteCategory.CumulateItemCount += childSiteCategory.CumulateItemCount;
                }
            }

            List<SiteCategory> organizedSiteCategory = new List<SiteCategory>();

            // Roots are ordered by DisplayOrder; each is emitted before its subtree.
            foreach (KeyValuePair<int, SiteCategory> n in categoriesByDepth[0].OrderBy(n => n.Value.DisplayOrder).ToDictionary(m => m.Key, m => m.Value))
            {
                organizedSiteCategory.Add(n.Value);
                RecursiveGetAllSiteCategories(n.Value, ref organizedSiteCategory);
            }


            return organizedSiteCategory;
        }

        private static void RecursiveGetAllSiteCategories(SiteCategory parentSiteCategory, ref List<SiteCategory> allChildSiteCategories)
        {
            // Children are appended depth-first, each followed by its own subtree.
            if (parentSiteCategory.Childs.Count > 0)
            {
                foreach (SiteCategory n in parentSiteCategory.Childs.OrderBy(n => n.DisplayOrder).ToList())
                {
                    allChildSiteCategories.Add(n);
                    RecursiveGetAllSiteCategories(n, ref allChildSiteCategories);
                }
            }
        }

        private static void RecursiveGetAllSiteCategories<T>(T parentSiteCategory, ref List<T> allChildSiteCategories)
            where T : SiteCategory
        {
            if (parentSiteCategory.Childs.Count > 0)
            {
                foreach (T n in parentSiteCategory.Childs.OrderBy(n => n.DisplayOrder).ToList())
                {
                    allChildSiteCategories.Add(n);
                    RecursiveGetAllSiteCategories<T>(n, ref allChildSiteCategories);
                }
            }
        }

        /// <summary>
        /// 取得一個分類的多語言字串(quick, common api)
        /// </summary>
        public static Dictionary<string, string> GetSiteCategorieNameRes(int categoryID, bool isRealTime)
        {
            // Keys use only the category ID, so the entries are shared across all applications.
            string cacheKey = GetCacheKeyOfSiteCategorieNameRes(categoryID);
            var res = CacheRepository.Get(cacheKey, isRealTime) as Dictionary<string, string>;
            if (res == null)
            {
                res = SiteCategoryDataProvider.Instance().GetSiteCategorieNameRes(categoryID);
                CacheRepository.Add(cacheKey, res, CachingExpirationTypes.Default);
            }
            return res;
        }

        public static void UpdateSiteCategorieNameRes(int categoryID, Dictionary<string, string> siteCategorieNameRes)
        {
            SiteCategoryDataProvider.Instance().UpdateSiteCategorieNameRes(categoryID, siteCategorieNameRes);
            string cacheKey = GetCacheKeyOfSiteCategorieNameRes(categoryID);
            var res = CacheRepository.Get(cacheKey, true) as Dictionary<string, string>;
            // The cache is refreshed only when an entry already exists; otherwise the next
            // GetSiteCategorieNameRes loads from the provider.
            if (res != null)
            {
                CacheRepository.AddOrReplace(cacheKey, siteCategorieNameRes, CachingExpirationTypes.Default);
            }
        }

        private static string GetCacheKeyOfSiteCategorieNameRes(int categoryID)
        {
            return string.Format("SiteCategorieNameRes:{0}", categoryID);
        }
    }
}
