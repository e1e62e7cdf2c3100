/*
 * Exercises the static Activities API and its data provider against the database: the activity
 * item catalogue and its settings for the site and for each member, a member's own feed and the
 * site's, and the friend inbox with its receiver filtering and deletions. Helpers build activities
 * of application 112 and push a row's DateCreated back by a number of days with MySQL-style date
 * arithmetic, so that the batch deletes with a 30-day cutoff pick it up. Reads through
 * ActivityDataProvider check what was stored, as opposed to what Activities hands back.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class ActivitiesTests
    {
        private static UserActivity NewUserActivity(int actorUserID, int relativeItemID, bool isPublic)
        {
            return new UserActivity { ApplicationID = 112, ActivityItemID = 1, LeadingActorUserID = actorUserID, LeadingActor = "actor",
                RelativeItemID = relativeItemID, RelativeItemName = "photo", Subject = "<a>new photo</a>", Body = "<img/>", IsPublic = isPublic };
        }

        private static FriendActivity NewFriendActivity(int actorUserID, int activityItemID, int relativeItemID)
        {
            return new FriendActivity { ApplicationID = 112, ActivityItemID = activityItemID, LeadingActorUserID = actorUserID,
                LeadingActor = "actor", RelativeItemID = relativeItemID, Subject = "<a>photo</a>", Body = "<img/>" };
        }

        private static void Age(string table, int activityID, int days)
        {
            // The table name is spliced into the SQL and the days into the interval; only the
            // ActivityID goes as a parameter. 40 days puts a row past the 30-day cutoffs used
            // below.
            Database.Execute("update " + table + " set DateCreated = now(3) - interval " + days + " day where ActivityID = @ID", new SqlParameter("@ID", activityID));
        }

        [Fact]
        public void ActivityItemsAndSettingsGlobalAndPerMember()
        {
            ActivityItem newPhoto = Activities.GetActivityItem("NewPhoto");
            Assert.Equal(112, newPhoto.ApplicationID);
            // Looking the item up by its ID gives the very same object as looking it up by its
            // key.
            Assert.Same(newPhoto, Activities.GetActivityItem(newPhoto.ItemID));
            Assert.Equal(3, Activities.GetActivityItems().Values.Count(i => i.ApplicationID == 112));
            Assert.Equal("上传照片", Activities.GetItemNameRes(newPhoto.ItemID)["zh-CN"]);

            Dictionary<string, ActivityItemSettings> global = Activities.GetGlobalActivityItemSettings(true);
            Assert.True(global["NewShareComment"].IsAllowSending);
            // The site-wide setting is turned off and read back through the data provider, then
            // the saved dictionary is written again so that it is on for the rest of the run.
            Activities.UpdateGlobalActivityItemSettingss(new Dictionary<string, ActivityItemSettings> {
                { "NewShareComment", new ActivityItemSettings { ItemID = 5, ItemKey = "NewShareComment", IsAllowReceiving = true, IsAllowSending = false } } });
            Assert.False(ActivityDataProvider.Instance().GetGlobalActivityItemSettingss()["NewShareComment"].IsAllowSending);
            Activities.UpdateGlobalActivityItemSettingss(global);
            Assert.True(ActivityDataProvider.Instance().GetGlobalActivityItemSettingss()["NewShareComment"].IsAllowSending);

            UserActivitySettings settings = new UserActivitySettings { UserID = 5001 };
            settings.ActivityItemSettingss["NewPhoto"] = new ActivityItemSettings { ItemID = newPhoto.ItemID, ItemKey = "NewPhoto", IsAllowReceiving = false, IsAllowSending = true };
            // Ignored friends map a user ID to a string, which is stored and read back unchanged.
            settings.IgnoredFriendUsersForReceiveActivities[5002] = "b:o:b";
            Activities.UpdateUserActivitySettings(settings);

            UserActivitySettings stored = ActivityDataProvider.Instance().GetUserActivitySettings(5001);
            Assert.False(stored.ActivityItemSettingss["NewPhoto"].IsAllowReceiving);
            Assert.Equal("b:o:b", stored.IgnoredFriendUsersForReceiveActivities[5002]);

            // A member's own item settings come first; the items he never set follow the site's.
            ActivityDataProvider.Instance().UpdateUserActivitySettingss(new UserActivitySettings { UserID = 5003, ActivityItemSettingss = settings.ActivityItemSettingss });
            UserActivitySettings merged = Activities.GetUserActivitySettings(5003, true);
            Assert.False(merged.IsAllowedInActivityItemsOfReceiving("NewPhoto"));
            Assert.True(merged.IsAllowedInActivityItemsOfReceiving("NewShareComment"));
            // Member 5004 has no settings of his own, so every item follows the site's.
            UserActivitySettings plain = Activities.GetUserActivitySettings(5004, true);
            Assert.True(plain.IsAllowedInActivityItemsOfReceiving("NewPhoto"));
            plain.ActivityItemSettingss["NewPhoto"].IsAllowReceiving = false;
            Activities.UpdateUserActivitySettings(plain);
            // Changing member 5004's copy and saving it must not change what another member
            // without settings, 5005, gets from the site's defaults.
            Assert.True(Activities.GetUserActivitySettings(5005, true).IsAllowedInActivityItemsOfReceiving("NewPhoto"));
        }

        [Fact]
        public void MemberAndSiteFeeds()
        {
            int actor = Database.StoreUser(5010, "feed5010"), fan = Database.StoreUser(5011, "fan5011");
            UserActivity shown = NewUserActivity(actor, 51001, true), hidden = NewUserActivity(actor, 51002, false), old = NewUserActivity(actor, 51003, true);
            Activities.CreateUserActivity(old);
            // Aged 40 days before the others are created, it ends up last in the newest-first
            // feed.
            Age("spb_UserActivities", old.ActivityID, 40);
            Activities.CreateUserActivity(shown);
            Activities.CreateUserActivity(hidden);

            // The member's own feed lists the non-public activity too, newest first; the site feed
            // lists only public ones.
            Assert.Equal(new[] { hidden.ActivityID, shown.ActivityID, old.ActivityID }, Activities.GetUserActivities(actor, null, null, 1, true).Records.Select(a => a.ActivityID));
            List<int> site = Activities.GetSiteUserActivities(112, 1).Records.Select(a => a.ActivityID).ToList();
            Assert.Contains(shown.ActivityID, site);
            Assert.DoesNotContain(hidden.ActivityID, site);
            Assert.Contains(shown.ActivityID, Activities.GetTopSiteUserActivities(112, 100).Select(a => a.ActivityID));

            Activities.DeleteUserActivity(actor, hidden.ActivityID);
            Assert.Null(ActivityDataProvider.Instance().GetUserActivity(hidden.ActivityID));
            // Only the 40-day-old activity is past the 30-day cutoff, so one row goes.
            Assert.Equal(1, Activities.BatchDeleteUserActivities(actor, 30));
            Assert.Equal(new[] { shown.ActivityID }, Activities.GetTopUserActivities(actor, null, null, 10, true).Select(a => a.ActivityID));
            Assert.Equal("<a>new photo</a>", ActivityDataProvider.Instance().GetUserActivity(shown.ActivityID).Subject);

            // Making the actor a favorite of the fan puts the actor's public activity in the fan's
            // favorite feed.
            FavoriteDataProvider.Instance().CreateUpdateFavorite("spb", "Users", new Favorite { UserID = fan, ItemID = actor, DisplayName = "feed5010", PrivacyStatus = PrivacyStatuses.Public }, DataProviderAction.Create);
            Assert.Equal(new[] { shown.ActivityID }, Activities.GetTopFavoriteActivities(fan, 112, 10).Select(a => a.ActivityID));
        }

        [Fact]
        public void FriendActivityInbox()
        {
            // The actor, a friend who receives everything, one who ignores the actor, and one who
            // refuses NewPhoto.
            int actor = 5020, plain = 5021, ignoring = 5022, notReceiving = 5023;
            User actorUser = Users.GetUser(Database.StoreUser(actor, "actor5020"), true);
            foreach (int friend in new[] { plain, ignoring, notReceiving })
                Friends.CreateFriend(actor, Database.StoreUser(friend, "friend" + friend));
            UserActivitySettings ignores = new UserActivitySettings { UserID = ignoring };
            ignores.IgnoredFriendUsersForReceiveActivities[actor] = "actor5020";
            ActivityDataProvider.Instance().UpdateUserActivitySettingss(ignores);
            UserActivitySettings refuses = new UserActivitySettings { UserID = notReceiving };
            refuses.ActivityItemSettingss["NewPhoto"] = new ActivityItemSettings { ItemID = 1, ItemKey = "NewPhoto", IsAllowReceiving = false, IsAllowSending = true };
            ActivityDataProvider.Instance().UpdateUserActivitySettingss(refuses);

            // Of the three friends, only plain is left as a receiver of NewPhoto.
            Assert.Equal(new[] { plain }, Activities.GetFriendActivityReceiverUserIDsFromFriends(actorUser, "NewPhoto"));

            FriendActivity photo = NewFriendActivity(actor, 1, 52001), again = NewFriendActivity(actor, 1, 52001), comment = NewFriendActivity(actor, 2, 52001);
            Activities.CreateFriendActivity(photo, new List<int> { plain, notReceiving });
            Age("spb_FriendActivities", photo.ActivityID, 40);
            Activities.CreateFriendActivity(again, new List<int> { ignoring });
            Activities.CreateFriendActivity(comment, new List<int> { plain, notReceiving });
            // It has the same actor, item and related item as photo, so it is not created and
            // keeps ID 0, even with other receivers and with photo already 40 days old.
            Assert.Equal(0, again.ActivityID);
            Assert.Equal(52001, ActivityDataProvider.Instance().GetFriendActivity(comment.ActivityID).RelativeItemID);
            Assert.Equal(new[] { comment.ActivityID, photo.ActivityID }, Activities.GetFriendActivities(plain, null, 1, true).Records.Select(a => a.ActivityID));
            Assert.Equal(comment.ActivityID, Activities.GetTopFriendActivities(plain, 112, 1, true).Single().ActivityID);
            // ignoring's only activity was the duplicate that was never created.
            Assert.Empty(Activities.GetFriendActivities(ignoring, null, 1, true).Records);

            Activities.DeleteFromFriendActivityInbox(plain, comment.ActivityID);
            Assert.Equal(new[] { photo.ActivityID }, Activities.GetFriendActivities(plain, null, 1, true).Records.Select(a => a.ActivityID));
            // Removes notReceiving's entries of item 2 only.
            Activities.DeteteFriendActivitiesByActivityItemID(notReceiving, 2);
            // notReceiving still holds photo, so the receiver list given to CreateFriendActivity
            // is not filtered by his NewPhoto setting.
            Assert.Equal(new[] { photo.ActivityID }, Activities.GetFriendActivities(notReceiving, null, 1, true).Records.Select(a => a.ActivityID));
            Activities.DeteteFriendActivitiesByUser(notReceiving, actor);
            Assert.Empty(Activities.GetFriendActivities(notReceiving, null, 1, true).Records);

            // Only photo, aged 40 days, is past the cutoff in plain's inbox; with no inbox left
            // holding it, the activity record is expected to be gone as well.
            Assert.Equal(1, Activities.BatchDeleteFromFriendActivityInbox(plain, 30));
            Assert.Empty(Activities.GetFriendActivities(plain, null, 1, true).Records);
            Assert.Null(ActivityDataProvider.Instance().GetFriendActivity(photo.ActivityID));

            FriendActivity older = NewFriendActivity(actor, 3, 52002), newer = NewFriendActivity(actor, 3, 52003);
            Activities.CreateFriendActivity(older, new List<int> { plain });
            Activities.CreateFriendActivity(newer, new List<int> { plain });
            Age("spb_FriendActivities", older.ActivityID, 40);
            // At least one, since other rows past 30 days in the table may be removed as well;
            // newer stays for the next step.
            Assert.True(Activities.BatchDeleteFriendActivities(30) >= 1);
            Assert.Null(ActivityDataProvider.Instance().GetFriendActivity(older.ActivityID));

            UserActivity own = NewUserActivity(actor, 52003, true);
            Activities.CreateUserActivity(own);
            // Removes, for application 112 and related item 52003, both the member's activity and
            // the friend activity.
            Activities.DeleteUserAndFriendActivities(112, 52003);
            Assert.Null(ActivityDataProvider.Instance().GetFriendActivity(newer.ActivityID));
            Assert.Null(ActivityDataProvider.Instance().GetUserActivity(own.ActivityID));
        }
    }
}
