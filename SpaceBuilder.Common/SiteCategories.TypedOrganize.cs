using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    public partial class SiteCategories
    {
        /// <summary>
        /// The typed counterpart of Organize, which it runs: the tree is built of the very T
        /// instances given, so the flat list it returns holds only them.
        /// </summary>
        private static List<T> Organize<T>(List<T> allSiteCategories, int maxDepth)
            where T : SiteCategory
        {
            return Organize(allSiteCategories.ConvertAll(n => (SiteCategory)n), maxDepth).ConvertAll(n => (T)n);
        }
    }
}
