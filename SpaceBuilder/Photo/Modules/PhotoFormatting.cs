/*
 * Cleans photo thread content just before it is created or updated: it records the poster's IP on
 * creation when the site tracks it, formats the subject, scrubs the body HTML and censors the body
 * when censorship is on.
 */
using System.Xml.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Utils;


namespace SpaceBuilder.Photo.Modules
{
    internal class PhotoFormatting: IPhotoModule
    {
        #region Overrides

        public void Init(PhotoEventManager em, XElement node)
        {
            // The handler is attached to BeforePhotoThreadChange, so its changes land on the
            // thread before it is saved.
            em.BeforePhotoThreadChange += new PhotoThreadEventHandler(em_BeforePhotoThreadChange);
        }

        #endregion

        //BeforePhotoThreadChange
        void em_BeforePhotoThreadChange(PhotoThread photo, GlobalEventArgs e)
        {
            // Only Create and Update change the thread; other states pass through untouched.
            if (e.State == ObjectState.Create || e.State == ObjectState.Update)
            {
                // Save the IP of the user at the time of posting:
                if (e.State == ObjectState.Create && SiteSettingsManager.GetSiteSettings().EnableTrackPostsByIP)
                    photo.UserHostAddress = WebUtils.IPAddress;

                // A simple formatting filter to remove undesirable tags, convert bare url's, etc.
                photo.Subject = Formatter.FormatSingleLinePlainTextForStorage(photo.Subject);
                // The body is scrubbed first, so censorship runs on the cleaned HTML.
                photo.BodyForDataTransmission = HtmlScrubber.Clean(photo.BodyForDataTransmission, false, true);

                if (SiteSettingsManager.GetSiteSettings().EnableCensorship)
                {
                    photo.BodyForDataTransmission = Censors.CensorPost(photo.BodyForDataTransmission);
                }
            }
        }
    }
}
