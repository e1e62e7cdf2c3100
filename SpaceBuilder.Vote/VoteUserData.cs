/*
 * A serializable per-user vote summary: thread counts plus the ID, subject and creation time of
 * the user's most recent thread. Each is a plain property over a private field, with no validation
 * and no derived values.
 */
using System;
using SpaceBuilder.Common;


namespace SpaceBuilder.Vote
{
    [Serializable]
    public class VoteUserData : SPBEntity
    {
		private int userid;
		/// <summary>
		/// Like the section counters, these three counts are set separately, and no sum is enforced
		/// between them.
		/// </summary>
		private int totalthreadcount;
		private int overduethreadcount;
		private int progressthreadcount;
		/// <summary>
		/// The three most-recent fields are assigned one by one. A new object holds ID 0, a null
		/// subject and DateTime.MinValue until they are filled.
		/// </summary>
		private int mostrecentthreadid;
		private string mostrecentsubject;
		private DateTime mostrecentdatecreated;
        
        public int UserID
        {
            get { return userid; }
            set { userid = value; }
        }
        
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
        
        public int MostRecentThreadID
        {
            get { return mostrecentthreadid; }
            set { mostrecentthreadid = value; }
        }
        
        public string MostRecentSubject
        {
            get { return mostrecentsubject; }
            set { mostrecentsubject = value; }
        }
        
        public DateTime MostRecentDateCreated
        {
            get { return mostrecentdatecreated; }
            set { mostrecentdatecreated = value; }
        }            
    }
}
