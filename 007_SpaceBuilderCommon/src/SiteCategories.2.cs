using System.Collections.Generic;
using System.Linq;

namespace SpaceBuilder.Common
{
    public partial class SiteCategories
    {
        /// <summary>
        /// The typed counterpart of Organize: rebuilds the tree of T in memory and returns it as
        /// one flat list in display order, each root followed by its whole subtree depth-first.
        /// Each Depth must lie in 0..maxDepth.
        /// </summary>
        private static List<T> Organize<T>(List<T> allSiteCategories, int maxDepth)
            where T : SiteCategory
        {
            SynchronizedDictionary<int, T>[] d = new SynchronizedDictionary<int, T>[maxDepth + 1];
            for (int i = 0; i <= maxDepth; i++)
            {
                d[i] = new SynchronizedDictionary<int, T>();
            }

            foreach (T n in allSiteCategories)
            {
                d[n.Depth][n.CategoryID] = n;
            }

            // From the deepest level up, so a parent's CumulateItemCount already includes its
            // grandchildren. A category whose parent is not one level above drops out.
            for (int i = maxDepth; i > 0; i--)
            {
                foreach (KeyValuePair<int, T> pair in d[i])
                {
                    if (!d[i - 1].ContainsKey(pair.Value.ParentID))
                        continue;

                    T parentSiteCategory = d[i - 1][pair.Value.ParentID];
                    if (parentSiteCategory.Childs.Any(n => n.CategoryID == pair.Key))
                        continue;
                    parentSiteCategory.Childs.Add(pair.Value);
                    parentSiteCategory.CumulateItemCount += pair.Value.CumulateItemCount;
                }
            }

            List<T> organizedSiteCategory = new List<T>();
            foreach (KeyValuePair<int, T> n in d[0].OrderBy(n => n.Value.DisplayOrder))
            {
                organizedSiteCategory.Add(n.Value);
                RecursiveGetAllSiteCategories<T>(n.Value, ref organizedSiteCategory);
            }

            return organizedSiteCategory;
        }
    }
}
