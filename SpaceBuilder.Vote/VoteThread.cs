using System;
using System.Collections.Generic;
using SpaceBuilder.Common;

namespace SpaceBuilder.Vote
{
    /// <summary>
    /// A vote: its question (Subject, Body), where it is presented and who owns it, how many
    /// options a voter may choose, and its options by OptionID.
    /// </summary>
    [Serializable]
    public class VoteThread : ExtendedAttributes
    {
        private Dictionary<int, VoteOption> voteOptions = new Dictionary<int, VoteOption>();

        public int ThreadID { get; set; }

        /// <summary>
        /// The owner within the present area (a member, a club...), named Owner.
        /// </summary>
        public int OwnerID { get; set; }

        public int PresentAreaID { get; set; }

        public string Owner { get; set; }

        /// <summary>
        /// The member who started the vote, named Author.
        /// </summary>
        public int UserID { get; set; }

        public string Author { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public string UserHostAddress { get; set; }

        public AuditingStatuses AuditingStatus { get; set; }

        public VoteStatuses VoteStaus { get; set; }

        /// <summary>
        /// Whether a voter may choose more than one option, at most MaxChooseCount.
        /// </summary>
        public bool IsMultiple { get; set; }

        public int MaxChooseCount { get; set; }

        public PrivacyStatuses PrivacyStatus { get; set; }

        public DateTime EndDate { get; set; }

        public DateTime DateCreated { get; set; }

        public Dictionary<int, VoteOption> VoteOptions
        {
            get { return voteOptions; }
        }
    }
}
