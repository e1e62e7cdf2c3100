/*
 * Before two site categories are merged, moves photo threads from the source category to the
 * target, but only when both categories belong to the photo application.
 */
using System.Xml.Linq;
using SpaceBuilder.Common;

namespace SpaceBuilder.Photo.Modules
{
    public class UpdatePhotoSiteCategoryForMerge : IServiceModule
    {
        public void Init(ServiceEventManager em, XElement node)
        {
            em.BeforeSiteCategoryMerge += new SiteCategoryMoveOrMergeEventHandler(em_BeforeSiteCategoryMerge);
        }

        private void em_BeforeSiteCategoryMerge(SiteCategory fromSiteCategory, SiteCategory toSiteCategory)
        {
            // A merge involving another application, or crossing applications, is ignored here.
            if (fromSiteCategory.ApplicationID == ApplicationIDs.Instance().Photo() &&
                toSiteCategory.ApplicationID == fromSiteCategory.ApplicationID)
                PhotoThreads.ChangeSiteCategories(fromSiteCategory.CategoryID, toSiteCategory.CategoryID);
        }
    }
}
