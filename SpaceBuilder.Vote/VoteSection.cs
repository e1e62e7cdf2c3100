/*
 * A serializable data holder for a vote section's identifiers and thread counters. Each property
 * is a plain get/set over its own private field, with no checks and no derived values.
 */
using System;
using SpaceBuilder.Common;


namespace SpaceBuilder.Vote
{
    [Serializable]
    public class VoteSection : SPBEntity
    {
		private int sectionid;
		private int presentareaid;
		private int ownerid;
		private int totalthreadcount;
		private int overduethreadcount;
		private int progressthreadcount;
        
        public int SectionID
        {
            get { return sectionid; }
            set { sectionid = value; }
        }
        
        public int PresentAreaID
        {
            get { return presentareaid; }
            set { presentareaid = value; }
        }
        
        public int OwnerID
        {
            get { return ownerid; }
            set { ownerid = value; }
        }
        
        /// <summary>
        /// The three counts are stored independently. Nothing here keeps TotalThreadCount equal to
        /// OverdueThreadCount plus ProgressThreadCount, so whoever fills the object sets each
        /// count.
        /// </summary>
        public int TotalThreadCount
        {
            get { return totalthreadcount; }
            set { totalthreadcount = value; }
        }
        
        public int OverdueThreadCount
        {
            get { return overduethreadcount; }
            set { overduethreadcount = value; }
        }
        
        public int ProgressThreadCount
        {
            get { return progressthreadcount; }
            set { progressthreadcount = value; }
        }            
    }
}
