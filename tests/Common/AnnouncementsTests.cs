/*
 * Checks announcement storage through ServiceDataProvider. It covers list order, next and previous
 * neighbours, hit counting through the counter job, expiry by the status task, admin search and
 * deletion. Every announcement uses present area 7500, which scopes the listings to this test's
 * rows.
 */
using System;
using System.Collections.Generic;
using SpaceBuilder.Common;
using Xunit;

namespace SpaceBuilder.Tests.Common
{
    public class AnnouncementsTests
    {
        /// <summary>
        /// Creates an announcement that is already Published and was released two days ago; the
        /// object is returned so its ThreadID can be used later.
        /// </summary>
        private static Announcement Announce(string subject, bool isSticky, DateTime dateExpired)
        {
            Announcement announcement = new Announcement { PresentAreaID = 7500, Subject = subject, SubjectStyle = "", Body = "", HyperLinkUrl = "",
                AnnouncementStatus = AnnouncementStatuses.Published, ReleaseDate = DateTime.Now.AddDays(-2), DateExpired = dateExpired, UserID = 7500,
                IPAddress = "127.0.0.1", IsSticky = isSticky };
            ServiceDataProvider.Instance().CreateUpdateDeleteAnnouncement(announcement, DataProviderAction.Create);
            return announcement;
        }

        [Fact]
        public void AnnouncementsAreListedCountedAndExpired()
        {
            ServiceDataProvider provider = ServiceDataProvider.Instance();
            Announcement first = Announce("Notice 1", false, DateTime.Now.AddDays(5));
            Announcement sticky = Announce("Notice 2", true, DateTime.Now.AddDays(5));
            Announcement old = Announce("Notice 3", false, DateTime.Now.AddDays(-1));
            first.Subject = "Notice one";
            provider.CreateUpdateDeleteAnnouncement(first, DataProviderAction.Update);

            // The sticky announcement is expected first; the other two follow newest first, and
            // `old` was created after `first`.
            Assert.Equal(new List<int> { sticky.ThreadID, old.ThreadID, first.ThreadID }, provider.GetAnnouncementIDs(7500, AnnouncementStatuses.Published, 100, 10, 1).GetAll());
            Announcement read = provider.GetAnnouncement(sticky.ThreadID);
            // The neighbour fields follow that order, and "Notice one" confirms that the earlier
            // Update call was stored.
            Assert.Equal(new object[] { "Notice 2", 7500, old.ThreadID, "Notice 3", first.ThreadID, "Notice one" },
                new object[] { read.Subject, read.PresentAreaID, read.NextThreadID, read.NextThreadSubject, read.PrevThreadID, read.PrevThreadSubject });

            // The increments only reach HitTimes after the AnnouncementCounter job runs; two
            // increments give 2.
            Counter.IncreaseCount<AnnouncementCounter>(IncreasableCountTypes.AnnouncementCount, first.ThreadID);
            Counter.IncreaseCount<AnnouncementCounter>(IncreasableCountTypes.AnnouncementCount, first.ThreadID);
            ConfiguredJobs.Run("AnnouncementCounter");
            Assert.Equal(2, provider.GetAnnouncement(first.ThreadID).HitTimes);

            provider.UpdateAnnouncementStatusTask();
            Assert.Equal(AnnouncementStatuses.Expired, provider.GetAnnouncement(old.ThreadID).AnnouncementStatus);
            // The admin search filters by status and by the "Notice" subject text, and it finds
            // only the expired announcement.
            Assert.Equal(new List<int> { old.ThreadID }, provider.GetAnnouncementsForAdmin(7500, AnnouncementStatuses.Expired, "Notice", 100, 10, 1).GetAll());

            // A delete needs only the ThreadID. Published ones were first and sticky (old is now
            // Expired), so the total drops from 2 to 1.
            provider.CreateUpdateDeleteAnnouncement(new Announcement { ThreadID = sticky.ThreadID }, DataProviderAction.Delete);
            Assert.Equal(1, provider.GetAnnouncementIDs(7500, AnnouncementStatuses.Published, 100, 10, 1).TotalRecords);
        }
    }
}
