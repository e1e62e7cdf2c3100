/*
 * Gives points to a photo's author when the photo is recommended. The handler is attached only if
 * points are enabled when Init runs, so enabling points later has no effect until modules are
 * initialized again. It reacts only to the creation of a recommendation in the photo application.
 */
using System.Xml.Linq;
using SpaceBuilder.Common;

namespace SpaceBuilder.Photo.Modules
{
    public class DisposePointForReCommendedPhotoSection : IServiceModule
    {
        public void Init(ServiceEventManager em, XElement node)
        {
            if (SiteSettingsManager.GetSiteSettings().EnablePoints)
            {
                em.RecommendedItemChange += new RecommendedItemEventHandler(em_RecommendedItemChange);
            }
        }

        private void em_RecommendedItemChange(RecommendedItem commendedItem, GlobalEventArgs e)
        {
            if (e.ApplicationID == ApplicationIDs.Instance().Photo() &&
                e.State == ObjectState.Create)
            {
                string userPointItemKey = string.Empty;
                UserPointItemRole userPointItemRole = null;

                // The recipient is the recommended item's author, and that author must exist
                // before any records are built.
                User toUser = Users.GetUser(commendedItem.AuthorUserID, false);
                if (toUser == null) return;

                userPointItemKey = UserPointItemKeys.Instance().RecommendedPhotoThread();
                userPointItemRole = Points.GetUserPointItemRole(userPointItemKey);
                if (userPointItemRole == null) return;

                // The item name is placed into a pattern in the recipient's language. The role
                // name passed below instead uses the current request's language.
                string note = string.Format(ResourceManager.GetString("Title_Pattern_Point_RecommendedGalleryThread", toUser.Language, e.ApplicationID), commendedItem.ItemName);

                System.Collections.Generic.List<UserPointRecord> records = Points.PopulateUserPointRecords(userPointItemRole, commendedItem.AuthorUserID, userPointItemRole.GetMultilingualItemName(Globals.GetCurrentUserLanguage()), note);
                Points.CreateUserPointRecords(records);
            }
        }
    }
}
