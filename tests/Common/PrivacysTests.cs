/*
 * Tests privacy through Privacys. A member's per-item degrees fall back to the site's, and
 * Validate decides for strangers, friends, anonymous viewers, stopped users and users given
 * special permission. The contact card built from a member follows these rules.
 */
using System.Collections.Generic;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class PrivacysTests
    {
        /// <summary>
        /// Builds a setting that carries only the key and the degree.
        /// </summary>
        private static PrivacyItemSettings Degree(string itemKey, PrivacyDegree degree)
        {
            return new PrivacyItemSettings { ItemKey = itemKey, PrivacyDegree = degree };
        }

        /// <summary>
        /// Saves all the member's settings, as his settings page does, with e-mail private and the
        /// mobile number public.
        /// </summary>
        private static void HideEmailShowMobile(int userID)
        {
            // Copies every current setting, the site's ones included where he has none, into new
            // objects and changes two, so the saved list covers every item.
            List<PrivacyItemSettings> settings = Privacys.GetUserPrivacyItemSettingss(userID, true).Values
                .Select(s => Degree(s.ItemKey, s.PrivacyDegree)).ToList();
            settings.Single(s => s.ItemKey == "UserProfile_Email").PrivacyDegree = PrivacyDegree.Private;
            settings.Single(s => s.ItemKey == "UserProfile_Mobile").PrivacyDegree = PrivacyDegree.Public;
            Privacys.UpdateUserPrivacySettingss(userID, settings);
        }

        [Fact]
        public void ValidateFollowsTheOwnersSettingsFriendsSpecialAndStoppedUsers()
        {
            PrivacyItemKeys keys = PrivacyItemKeys.Instance();
            User stranger = Users.GetUser(Database.StoreUser(6102, "p-stranger"), true);
            User friend = Users.GetUser(Database.StoreUser(6103, "p-friend"), true);
            User special = Users.GetUser(Database.StoreUser(6104, "p-special"), true);
            Database.StoreUser(6101, "p-owner");
            Friends.CreateFriend(6101, 6103);
            HideEmailShowMobile(6101);

            // QQ was not changed and stays at Friend.
            Assert.Equal(PrivacyDegree.Friend, Privacys.GetPrivacyItemSettings(6101, keys.UserProfile_QQ(), true).PrivacyDegree);
            // E-mail is private and mobile is public; QQ is for friends, so a stranger fails, a
            // friend passes and a null viewer fails.
            Assert.False(Privacys.Validate(6101, stranger, keys.UserProfile_Email()));
            Assert.True(Privacys.Validate(6101, stranger, keys.UserProfile_Mobile()));
            Assert.False(Privacys.Validate(6101, stranger, keys.UserProfile_QQ()));
            Assert.True(Privacys.Validate(6101, friend, keys.UserProfile_QQ()));
            Assert.False(Privacys.Validate(6101, null, keys.UserProfile_QQ()));

            // Stopping the stranger hides even the public mobile number, and removing the stop
            // restores it.
            Privacys.CreateStopedUser(new StopedUser { UserID = 6101, ToUserID = 6102 });
            Assert.False(Privacys.Validate(6101, stranger, keys.UserProfile_Mobile()));
            Privacys.DeleteStopedUser(6101, 6102);
            Assert.True(Privacys.Validate(6101, stranger, keys.UserProfile_Mobile()));
            Assert.Empty(PrivacyDataProvider.Instance().GetStopedUsers(6101));

            // The special user is allowed only the e-mail; mobile stays public and QQ stays denied
            // to him, since he is not a friend.
            Privacys.UpdateUserSpecialPrivacyItemSettingss(6101, 6104, "p-special", new List<SpecialPrivacyItemSettings> { new SpecialPrivacyItemSettings { ItemKey = keys.UserProfile_Email(), IsAllowed = true } });
            Assert.True(Privacys.Validate(6101, special, keys.UserProfile_Email()));
            Assert.True(Privacys.Validate(6101, special, keys.UserProfile_Mobile()));
            Assert.False(Privacys.Validate(6101, special, keys.UserProfile_QQ()));
            Assert.Equal("p-special", PrivacyDataProvider.Instance().GetSpecialPrivacyUsers(6101)[6104].ToUserDisplayName);
            Assert.True(PrivacyDataProvider.Instance().GetUserSpecialPrivacyItemSettingss(6101, 6104)[keys.UserProfile_Email()].IsAllowed);
            // Removing the special user also drops his item settings.
            Privacys.DeleteSpecialPrivacyUser(6101, 6104);
            Assert.False(Privacys.Validate(6101, special, keys.UserProfile_Email()));
            Assert.Empty(PrivacyDataProvider.Instance().GetUserSpecialPrivacyItemSettingss(6101, 6104));

            // Saving the e-mail alone leaves the other items at the site's settings.
            Privacys.UpdateUserPrivacySettingss(6101, new List<PrivacyItemSettings> { Degree(keys.UserProfile_Email(), PrivacyDegree.Public) });
            Assert.True(Privacys.Validate(6101, stranger, keys.UserProfile_Email()));
            Assert.True(Privacys.Validate(6101, friend, keys.UserProfile_QQ()));
            // Mobile is no longer among his own settings and falls back to the site's degree,
            // which a stranger fails.
            Assert.False(Privacys.Validate(6101, stranger, keys.UserProfile_Mobile()));
        }

        [Fact]
        public void PrivacyItemsAndTheSiteSettingsAreShipped()
        {
            PrivacyItem email = Privacys.GetPrivacyItems(true).Single(i => i.ItemKey == "UserProfile_Email");
            // Item names and descriptions come from resources, read here in en-US.
            Assert.Equal("E-mail", Privacys.GetItemNameRes(email.ItemID)["en-US"]);
            Assert.Equal("Who may see my e-mail address", Privacys.GetDescriptionRes(email.ItemID)["en-US"]);
            // The site's own degree for e-mail is Friend.
            Assert.Equal(PrivacyDegree.Friend, Privacys.GetGlobalPrivacySettingss(true)["UserProfile_Email"].PrivacyDegree);

            // A member without settings of his own follows the site's, also once he has been read.
            Assert.False(Privacys.GetUserPrivacyItemSettingss(21001, true).ContainsKey("i6-Item"));
            Privacys.UpdateGlobalPrivacySettingss(new List<PrivacyItemSettings> { Degree("i6-Item", PrivacyDegree.Private) });
            Assert.Equal(PrivacyDegree.Private, Privacys.GetGlobalPrivacySettingss(true)["i6-Item"].PrivacyDegree);
            Assert.Equal(PrivacyDegree.Private, Privacys.GetUserPrivacyItemSettingss(21001, true)["i6-Item"].PrivacyDegree);
        }

        [Fact]
        public void AContactCardShowsWhatTheOwnersPrivacyLetsTheViewerSee()
        {
            Database.StoreUser(6111, "c-owner");
            // Fills the contact fields directly in the users table.
            Database.Execute("update spb_Users set PublicEmail = 'owner@example.org', Mobile = '123', QQIM = '456', HomeTel = '789', Title = 'Boss' where UserID = 6111");
            User viewer = Users.GetUser(Database.StoreUser(6112, "c-viewer"), true);
            HideEmailShowMobile(6111);

            // The viewer is a stranger, so the fields the owner's settings keep from him come back
            // null, while mobile and title are filled.
            Contact contact = Contacts.ConvertUserToContact(viewer, Users.GetUser(6111, true));

            Assert.Equal("c-owner", contact.Nickname);
            Assert.Null(contact.PersonEmail);
            Assert.Equal("123", contact.Mobile);
            Assert.Null(contact.QQIM);
            Assert.Null(contact.HomeTel);
            Assert.Equal("Boss", contact.Title);
        }
    }
}
