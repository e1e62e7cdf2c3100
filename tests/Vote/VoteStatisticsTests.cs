/*
 * Covers vote statistics kept per section and per member. It checks a section's recount, the
 * scheduled VoteStatistics job, the counts of votes awaiting moderation, and passing a deleted
 * member's votes to another user. The job is expected to close votes whose end date has passed,
 * count a member's votes and add queued view counts.
 */
using System;
using System.Collections.Generic;
using SpaceBuilder.Common;
using SpaceBuilder.Vote;
using Xunit;

namespace SpaceBuilder.Tests.Vote
{
    public class VoteStatisticsTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test fetches the provider for
        /// itself.
        /// </summary>
        private readonly VoteDataProvider provider = VoteDataProvider.Instance();

        [Fact]
        public void ASectionIsCreatedRecountedAndDeleted()
        {
            VoteSections.CreateSection(new VoteSection { PresentAreaID = Votes.AreaID, OwnerID = 10040 });
            Assert.Equal(10040, VoteSections.GetSection(Votes.AreaID, 10040, true).OwnerID);
            Votes.Create(10040, 10040, "running", "x");
            VoteThread closed = Votes.Create(10040, 10040, "closed", "x");
            // One of the section's two votes is marked Expired, so the recount should give 2 in
            // total, 1 overdue and 1 in progress.
            closed.VoteStaus = VoteStatuses.Expired;
            provider.CreateUpdateThread(closed, DataProviderAction.Update);

            // The reset takes section IDs, so the section is looked up by area and owner first.
            provider.ExecVoteSectionResetStatistics(new List<int> { provider.GetSection(Votes.AreaID, 10040).SectionID });
            VoteSection counted = provider.GetSection(Votes.AreaID, 10040);
            Assert.Equal(new[] { 2, 1, 1 }, new[] { counted.TotalThreadCount, counted.OverdueThreadCount, counted.ProgressThreadCount });

            VoteSections.DeleteSection(Votes.AreaID, 10040);
            Assert.Null(VoteSections.GetSection(Votes.AreaID, 10040, true));
            Assert.Null(provider.GetSection(Votes.AreaID, 10040));

            // A section created again after its deletion is found again.
            VoteSections.CreateSection(new VoteSection { PresentAreaID = Votes.AreaID, OwnerID = 26030 });
            VoteSections.DeleteSection(Votes.AreaID, 26030);
            VoteSections.CreateSection(new VoteSection { PresentAreaID = Votes.AreaID, OwnerID = 26030 });
            Assert.Equal(26030, VoteSections.GetSection(Votes.AreaID, 26030, true).OwnerID);
        }

        [Fact]
        public void StatisticsCloseEndedVotesAndCountAMembersVotesAndViews()
        {
            provider.CreateUserData(new VoteUserData { UserID = 10050 });
            VoteThread ended = Votes.Create(10050, 10050, "ended", "x");
            // The end date passes while the status stays Publishing, so the later Expired status
            // has to come from the job.
            ended.EndDate = DateTime.Now.AddDays(-1);
            provider.CreateUpdateThread(ended, DataProviderAction.Update);
            int recent = Votes.Create(10050, 10050, "recent", "x").ThreadID;
            // Two queued view counts for the same thread, 3 and 2, are expected to add up to 5
            // hits once the job runs.
            provider.SaveVoteThreadCounterQueue(new Dictionary<int, int> { { recent, 3 } });
            provider.SaveVoteThreadCounterQueue(new Dictionary<int, int> { { recent, 2 } });

            ConfiguredJobs.Run("VoteStatistics");
            VoteUserData data = provider.GetUserData(10050);
            // The job is expected to count 2 votes, 1 overdue and 1 running, and to name "recent",
            // the newer vote, as the most recent.
            Assert.Equal(new[] { 2, 1, 1, recent }, new[] { data.TotalThreadCount, data.OverdueThreadCount, data.ProgressThreadCount, data.MostRecentThreadID });
            Assert.Equal("recent", data.MostRecentSubject);
            Assert.Equal(VoteStatuses.Expired, provider.GetThread(ended.ThreadID).VoteStaus);
            Assert.Equal(5, Convert.ToInt32(Database.Scalar("select HitTimes from spb_VoteThreads where ThreadID = " + recent)));

            provider.DeleteUserData(10050);
            Assert.Null(provider.GetUserData(10050));
        }

        [Fact]
        public void ManageableCountsCountWhatWaitsAndAMembersVotesPassToAnother()
        {
            // Other tests also leave votes in these states, so only the rise of one in each count
            // is asserted.
            Dictionary<VoteManageableCounts, int> before = provider.GetManageableCounts();
            int pending = Votes.Create(10060, 10060, "pending", "x").ThreadID;
            int again = Votes.Create(10060, 10060, "again", "x").ThreadID;
            provider.UpdateThreadAuditingStatus(new List<int> { pending }, AuditingStatuses.Unaudited);
            provider.UpdateThreadAuditingStatus(new List<int> { again }, AuditingStatuses.Again);
            Dictionary<VoteManageableCounts, int> after = provider.GetManageableCounts();
            Assert.Equal(before[VoteManageableCounts.PendingThreadCount] + 1, after[VoteManageableCounts.PendingThreadCount]);
            Assert.Equal(before[VoteManageableCounts.AgainThreadCount] + 1, after[VoteManageableCounts.AgainThreadCount]);

            Database.StoreUser(10061, "vote_heir");
            provider.CreateUserData(new VoteUserData { UserID = 10060 });
            // After the reassignment, 10061 is expected to own both votes, newest first (again
            // before pending), each authored by vote_heir. 10060's user data is deleted.
            provider.DeleteUserAndReassignContent(10060, "vote_heir");
            Assert.Equal(new[] { again, pending }, provider.GetUserVoteThreadIDs(null, 10061, VoteScopes.myCreated, null, null, true, 100, 10, 1).GetAll());
            Assert.Equal("vote_heir", provider.GetThread(pending).Author);
            Assert.Null(provider.GetUserData(10060));
        }
    }
}
