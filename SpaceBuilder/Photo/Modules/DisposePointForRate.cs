/*
 * Awards points when a photo is rated. Rate events from every application arrive here, but only
 * photo ratings are processed: point records for the rater are built from the RatePhotoThread
 * point role and then stored.
 */
using System.Xml.Linq;
using SpaceBuilder.Common;

namespace SpaceBuilder.Photo.Modules
{
    public class DisposePointForRate : IServiceModule
    {
        public void Init(ServiceEventManager em, XElement node)
        {
            em.Rate += new RateEventHandler(em_Rate);
        }

        private void em_Rate(Rating rating, GlobalEventArgs e)
        {
            if (e.ApplicationID == ApplicationIDs.Instance().Photo())
            {

                UserPointItemRole userPointItemRole = null;

                userPointItemRole = Points.GetUserPointItemRole(UserPointItemKeys.Instance().RatePhotoThread());
                // If no point role is configured for this key, no points are given.
                if (userPointItemRole == null) return;

                string note;
                // The note is resolved in the current request's language, not in a stored language
                // of the rater.
                note = ResourceManager.GetString("Title_Point_RateGalleryThread", Globals.GetCurrentUserLanguage(), e.ApplicationID);

                System.Collections.Generic.List<UserPointRecord> records = Points.PopulateUserPointRecords(userPointItemRole, rating.UserID, userPointItemRole.GetMultilingualItemName(Globals.GetCurrentUserLanguage()), note);
                Points.CreateUserPointRecords(records);
            }
        }
    }
}
