/*
 * Exercises the vote provider's thread, option and voting calls. It covers storing, updating and
 * deleting a vote with its options, recording votes and counting voters, and listing vote IDs. The
 * lists are ordered by sort order, member scope, owner, admin keyword, auditing and privacy
 * filters, with paging. Votes.Create supplies running, public, approved votes, which each case
 * then alters through the provider.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using SpaceBuilder.Common;
using SpaceBuilder.Vote;
using Xunit;

namespace SpaceBuilder.Tests.Vote
{
    public class VoteThreadTests
    {
        private readonly VoteDataProvider provider = VoteDataProvider.Instance();

        [Fact]
        public void AVoteWithItsOptionsIsStoredReadUpdatedAuditedAndDeleted()
        {
            // Options must come back in creation order, with the OptionName values set by
            // Votes.Create.
            VoteThread thread = VoteThreads.GetThread(Votes.Create(10001, 10001, "Lunch?", "Rice", "Noodles").ThreadID, true);
            Assert.Equal("Lunch?", thread.Subject);
            Assert.Equal(new[] { "Rice", "Noodles" }, thread.VoteOptions.Values.Select(o => o.OptionName));

            thread.Subject = "Dinner?";
            provider.CreateUpdateThread(thread, DataProviderAction.Update);
            // The first option is Rice; it is renamed and saved on its own, apart from the thread
            // update.
            VoteOption rice = thread.VoteOptions.Values.First();
            rice.OptionName = "Fried rice";
            provider.CreateUpdateVoteOption(rice, DataProviderAction.Update);
            provider.UpdateThreadAuditingStatus(new List<int> { thread.ThreadID }, AuditingStatuses.Unaudited);

            VoteThread updated = provider.GetThread(thread.ThreadID);
            Assert.Equal("Dinner?", updated.Subject);
            // VoteOptions is keyed by OptionID, so the renamed option is found by its ID.
            Assert.Equal("Fried rice", updated.VoteOptions[rice.OptionID].OptionName);
            Assert.Equal(AuditingStatuses.Unaudited, updated.AuditingStatus);

            provider.DeleteThread(thread.ThreadID);
            Assert.Null(provider.GetThread(thread.ThreadID));
        }

        [Fact]
        public void CastVotesAreRecordedCountedAndListedByOption()
        {
            VoteThread thread = provider.GetThread(Votes.Create(10010, 10010, "Colour?", "Red", "Blue").ThreadID);
            // red is the first option created and blue the last.
            int red = thread.VoteOptions.Values.First().OptionID, blue = thread.VoteOptions.Values.Last().OptionID;
            List<VoteRecord> records = new List<VoteRecord>
            {
                new VoteRecord { ThreadID = thread.ThreadID, OptionID = red, UserID = 10011, UserDisplayName = "ann" },
                new VoteRecord { ThreadID = thread.ThreadID, OptionID = blue, UserID = 10012, UserDisplayName = "bob", IsAnonymousVote = true },
                new VoteRecord { ThreadID = thread.ThreadID, OptionID = red, UserID = 10013, UserDisplayName = "cy" }
            };
            // Vote stores the records, but VoterCount is raised separately, here once per record,
            // for a total of 3.
            provider.Vote(records);
            foreach (VoteRecord record in records)
                provider.AddThreadVoterCount(thread.ThreadID);

            // Vote fills in each record's generated RecordID.
            Assert.All(records, r => Assert.True(r.RecordID > 0));
            // All three voters are listed in voting order, the anonymous voter 10012 included.
            Assert.Equal(new[] { 10011, 10012, 10013 }, provider.GetAllVoterIDs(thread.ThreadID));
            Assert.Equal(3, Convert.ToInt32(Database.Scalar("select VoterCount from spb_VoteThreads where ThreadID = " + thread.ThreadID)));
            BlockPagingData<VoteRecord> ofRed = provider.GetVoteRecordsOfOption(red, 100, 10, 1);
            Assert.Equal(2, ofRed.TotalRecords);
            // Red's two votes list newest first: 10013 before 10011.
            Assert.Equal(new[] { 10013, 10011 }, ofRed.GetAll().Select(r => r.UserID));
            // The anonymous flag is kept on the stored record.
            Assert.True(provider.GetVoteRecordsOfOption(blue, 100, 10, 1).GetAll().Single().IsAnonymousVote);

            // A record that the store refuses (a trigger here nulls its voter) fails the call.
            Database.Execute("create trigger spb_VoteRecords_26014 before insert on spb_VoteRecords for each row set NEW.UserID = if(NEW.UserID = 26014, null, NEW.UserID)");
            // The trigger is dropped in finally, so later inserts by voter 26014 are not affected
            // even if the assertion fails.
            try
            {
                Assert.Throws<SqlException>(() => provider.Vote(new List<VoteRecord> { new VoteRecord { ThreadID = thread.ThreadID, OptionID = blue, UserID = 26014 } }));
            }
            finally
            {
                Database.Execute("drop trigger spb_VoteRecords_26014");
            }
        }

        [Fact]
        public void VotesAreListedBySortOrderMemberScopeOwnerAndForTheAdmin()
        {
            // Member 10020 starts a, b and c in their own space and votes on 10021's vote.
            int a = Votes.Create(10020, 10020, "alpha", "x").ThreadID;
            int b = Votes.Create(10020, 10020, "beta", "x").ThreadID;
            int c = Votes.Create(10020, 10020, "gamma", "x").ThreadID;
            VoteThread other = provider.GetThread(Votes.Create(10021, 10021, "delta", "x").ThreadID);
            // The vote on 10021's single option puts that vote in 10020's joined list.
            provider.Vote(new List<VoteRecord> { new VoteRecord { ThreadID = other.ThreadID, OptionID = other.VoteOptions.Keys.Single(), UserID = 10020 } });
            // b gets two voters and c one, but c is then set to Unaudited.
            provider.AddThreadVoterCount(b);
            provider.AddThreadVoterCount(b);
            provider.AddThreadVoterCount(c);
            provider.UpdateThreadAuditingStatus(new List<int> { c }, AuditingStatuses.Unaudited);

            // Ranking 10020's approved votes by voter count gives b (2) then a (0); c is left out
            // by the Approved filter.
            Assert.Equal(new[] { b, a }, provider.GetVoteThreadIDsSortBy(Votes.AreaID, 10020, VoteThreadSortBy.VoterCount, VoteStatuses.Publishing,
                PrivacyStatusesForDisplay.Public, AuditingStatusesForDisplay.Approved, 10).GetAll());
            // With no auditing filter, myCreated keeps the unaudited c, and lists newest first: c,
            // b, a.
            Assert.Equal(new[] { c, b, a }, provider.GetUserVoteThreadIDs(null, 10020, VoteScopes.myCreated, null, null, true, 100, 10, 1).GetAll());
            Assert.Equal(new[] { other.ThreadID }, provider.GetUserVoteThreadIDs(null, 10020, VoteScopes.myJoined, null, null, true, 100, 10, 1).GetAll());
            Friends.CreateFriend(10020, 10021);
            // Once 10020 and 10021 are friends, the friends' scope lists 10021's vote.
            Assert.Equal(new[] { other.ThreadID }, provider.GetUserVoteThreadIDs(null, 10020, VoteScopes.myFriend, null, null, true, 100, 10, 1).GetAll());

            // With page size 2, page 2 of c, b, a holds only a, while TotalRecords still counts
            // all 3.
            BlockPagingID secondPage = provider.GetOwnerVoteThreadIDs(Votes.AreaID, 10020, null, null, true, 100, 2, 2);
            Assert.Equal(new[] { a }, secondPage.GetAll());
            Assert.Equal(3, secondPage.TotalRecords);

            // The admin search "gam" with the Waiting filter finds the unaudited c. "alp" matches
            // a, but a is approved, so nothing is returned.
            Assert.Equal(new[] { c }, provider.GetVoteThreadIDsForAdmin(null, 10020, null, "gam", AuditingStatusesForDisplay.Waiting, 100, 10, 1).GetAll());
            Assert.Empty(provider.GetVoteThreadIDsForAdmin(null, 10020, null, "alp", AuditingStatusesForDisplay.Waiting, 100, 10, 1).GetAll());

            // The keyword's % and _ match only themselves: "f-beta 50% off" is not found.
            int f = Votes.Create(10022, 10022, "f-alpha 50%_off", "x").ThreadID;
            Votes.Create(10022, 10022, "f-beta 50% off", "x");
            // The "f-alpha 50%_off" subject contains the keyword literally and is found; "f-beta
            // 50% off" lacks the underscore and is not.
            Assert.Equal(new[] { f }, provider.GetVoteThreadIDsForAdmin(null, 10022, null, "50%_off", null, 100, 10, 1).GetAll());

            // A privacy status for display leaves out 26020's private vote, in his, his friend's and his space's list.
            int open = Votes.Create(26020, 26020, "open", "x").ThreadID;
            VoteThread hidden = Votes.Create(26020, 26020, "hidden", "x");
            hidden.PrivacyStatus = PrivacyStatuses.Privacy;
            provider.CreateUpdateThread(hidden, DataProviderAction.Update);
            Friends.CreateFriend(26020, 26021);
            // The hidden vote is stored with Privacy status, so each list with a display filter
            // returns only the open vote.
            Assert.Equal(new[] { open }, provider.GetUserVoteThreadIDs(null, 26020, VoteScopes.myCreated, PrivacyStatusesForDisplay.Public, null, true, 100, 10, 1).GetAll());
            Assert.Equal(new[] { open }, provider.GetUserVoteThreadIDs(null, 26021, VoteScopes.myFriend, PrivacyStatusesForDisplay.OnlyFriend_GreaterThanOrEqual, null, true, 100, 10, 1).GetAll());
            Assert.Equal(new[] { open }, provider.GetOwnerVoteThreadIDs(Votes.AreaID, 26020, PrivacyStatusesForDisplay.Public, null, true, 100, 10, 1).GetAll());
        }
    }
}
