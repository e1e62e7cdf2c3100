using System;

namespace SpaceBuilder.Vote
{
    /// <summary>
    /// One option chosen by one voter; a multiple-choice vote gives a record per chosen option.
    /// </summary>
    [Serializable]
    public class VoteRecord
    {
        public int RecordID { get; set; }

        public int ThreadID { get; set; }

        public int OptionID { get; set; }

        public int UserID { get; set; }

        public string UserDisplayName { get; set; }

        /// <summary>
        /// Whether the voter is not to be shown.
        /// </summary>
        public bool IsAnonymousVote { get; set; }
    }
}
