using System;
using SpaceBuilder.Common;
using SpaceBuilder.Vote;

namespace SpaceBuilder.Tests.Vote
{
    /// <summary>
    /// Stores the votes that the vote tests start from.
    /// </summary>
    internal static class Votes
    {
        public static readonly int AreaID = PresentAreaIDs.Instance().Channel();

        /// <summary>
        /// Stores a running, public, approved single-choice vote of userID in ownerID's space of
        /// the channel, with the options named.
        /// </summary>
        public static VoteThread Create(int userID, int ownerID, string subject, params string[] options)
        {
            VoteThread thread = new VoteThread
            {
                OwnerID = ownerID, PresentAreaID = AreaID, Owner = "owner" + ownerID, UserID = userID, Author = "user" + userID,
                Subject = subject, Body = "Which one?", AuditingStatus = AuditingStatuses.UnAudited_PublicAccessible,
                VoteStaus = VoteStatuses.Publishing, MaxChooseCount = 1, PrivacyStatus = PrivacyStatuses.Public, EndDate = DateTime.Now.AddDays(7)
            };
            VoteDataProvider.Instance().CreateUpdateThread(thread, DataProviderAction.Create);
            foreach (string option in options)
                VoteDataProvider.Instance().CreateUpdateVoteOption(new VoteOption { ThreadID = thread.ThreadID, OptionName = option }, DataProviderAction.Create);
            return thread;
        }
    }
}
