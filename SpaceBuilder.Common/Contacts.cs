/*
 * Builds a Contact card from a profile owner's data for a given viewer. Each contact channel, and
 * two grouped blocks of personal and business details, is copied only when Privacys.Validate
 * allows that viewer to see the matching privacy item of the owner. Common fields are filled
 * first. The method then branches on the owner's UserType to add person-specific or
 * company-specific details. It keeps no state and returns a new Contact on each call.
 */
using System;
using System.Linq;
using System.Web.Configuration;

namespace SpaceBuilder.Common
{
    public static class Contacts
    {
        /// <summary>
        /// user is the viewer and may be null (an anonymous visitor); toUser is the profile owner
        /// and must not be null.
        /// </summary>
        public static Contact ConvertUserToContact(User user, User toUser)
        {
            Contact contact = new Contact();
            contact.DisplayName = toUser.DisplayName;
            contact.Nickname = toUser.NickName;
            // Each channel is checked on its own, so a viewer may get the email but not the
            // mobile; a field that is refused is simply not set on the Contact.
            if (Privacys.Validate(toUser.UserID, user, PrivacyItemKeys.Instance().UserProfile_Email()))
                contact.PersonEmail = toUser.PublicEmail;
            if (Privacys.Validate(toUser.UserID, user, PrivacyItemKeys.Instance().UserProfile_Mobile()))
                contact.Mobile = toUser.Mobile;
            if (Privacys.Validate(toUser.UserID, user, PrivacyItemKeys.Instance().UserProfile_Msn()))
                contact.MsnIM = toUser.MsnIM;
            if (Privacys.Validate(toUser.UserID, user, PrivacyItemKeys.Instance().UserProfile_YahooIM()))
                contact.YahooIM = toUser.YahooIM;
            if (Privacys.Validate(toUser.UserID, user, PrivacyItemKeys.Instance().UserProfile_QQ()))
                contact.QQIM = toUser.QQIM;
            if (Privacys.Validate(toUser.UserID, user, PrivacyItemKeys.Instance().UserProfile_Skype()))
                contact.SkypeIM = toUser.SkypeIM;
            // The remark names the site the card came from: "from: " followed by the configured
            // SiteName.
            contact.Remark = string.Format("from: {0}", SiteSettingsManager.GetSiteSettings().SiteName);
            contact.DateCreated = DateTime.Now;
            
            // Owners that are neither Person nor Company get only the common fields set above.
            if (toUser.UserType == UserTypes.Person)
            {
                // The cast relies on UserType matching the object's real type; a Person-typed user
                // that is not a PersonUser makes the cast throw InvalidCastException.
                PersonUser personUser = (PersonUser)toUser;
                contact.Gender = personUser.Gender;
                if (Privacys.Validate(toUser.UserID, user, PrivacyItemKeys.Instance().UserProfile_PersonalContactInfo()))
                {
                    contact.HomeTel = personUser.HomeTel;
                    contact.HomeFax = personUser.HomeFax;
                    contact.PersonAddress = personUser.PersonAddress;
                    contact.PersonPostcode = personUser.PersonPostcode;
                }
                // An area code with no matching Area leaves PersonArea unset instead of failing.
                Area area = Areas.GetArea(personUser.NowAreaCode, false);
                if (area != null) contact.PersonArea = Areas.GetArea(personUser.NowAreaCode, false).Name;
                contact.PersonWebAddress = personUser.PersonalHomepage;
                if (Privacys.Validate(toUser.UserID, user, PrivacyItemKeys.Instance().UserProfile_BusinessContactInfo()))
                {
                    contact.Title = personUser.Title;
                    contact.CompanyName = personUser.CompanyName;
                    contact.WorkTel = personUser.WorkTel;
                    contact.CompanyFax = personUser.CompanyFax;
                    contact.CompanyAddress = personUser.CompanyAddress;
                }
                // Gender, the area names, homepages, company postcode and company web address are
                // copied outside the two grouped privacy checks.
                Area companyArea = Areas.GetArea(personUser.CompanyAreaCode, false);
                if (companyArea != null) contact.CompanyArea = companyArea.Name;
                contact.CompanyPostcode = personUser.CompanyPostcode;
                contact.CompanyWebAddress = personUser.CompanyWebAddress;
            }
            else if (toUser.UserType == UserTypes.Company)
            {
                CompanyUser companyUser = (CompanyUser)toUser;
                contact.WorkTel = companyUser.LinkTel;
                // The contact person's name replaces the owner's display name only when it is
                // non-empty; otherwise the DisplayName set above stays.
                if(!string.IsNullOrEmpty(companyUser.Linkman)) contact.DisplayName = companyUser.Linkman;
                contact.Title = companyUser.LinkmanDuty;
                contact.CompanyFax = companyUser.Fax;
                Area companyArea = Areas.GetArea(companyUser.AreaCode, false);
                if (companyArea != null) contact.CompanyArea = companyArea.Name;
                contact.CompanyAddress = companyUser.Address;
                contact.CompanyPostcode = companyUser.Postcode;
                contact.CompanyWebAddress = companyUser.PersonalHomepage;
            }
            return contact;
        }
    }
}
