using System;

namespace SpaceBuilder.Vote
{
    /// <summary>
    /// One option of a vote.
    /// </summary>
    [Serializable]
    public class VoteOption
    {
        public int OptionID { get; set; }

        public int ThreadID { get; set; }

        public string OptionName { get; set; }
    }
}
