/*
 * Defines the vote application's data access as abstract operations that a configured subclass
 * implements, plus protected helpers that turn an IDataReader row into vote objects. The static
 * constructor builds the configured provider once. Callers reach it only through Instance and
 * never construct a provider themselves. The Populate helpers read columns by name with Convert,
 * so the subclass's queries must supply each named column, and only the columns the helpers handle
 * specially may be NULL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SpaceBuilder.Common;

namespace SpaceBuilder.Vote
{
    /// <summary>
    /// Data access of the vote application. Its one instance is built from the
    /// "VoteDataProvider" entry of SPBConfig's providers on first use of the type.
    /// </summary>
    public abstract class VoteDataProvider
    {
        /// <summary>
        /// The key the static constructor uses to look up the provider entry in SPBConfig's
        /// Providers collection.
        /// </summary>
        public static readonly string VoteDataProviderName = "VoteDataProvider";
        /// <summary>
        /// Only the static constructor assigns this field, so every Instance call returns the same
        /// object.
        /// </summary>
        private static VoteDataProvider _defaultInstance = null;

        /// <summary>
        /// Runs once, before the first use of any static member. An exception here is rethrown as
        /// TypeInitializationException on that use and on every later use of VoteDataProvider in
        /// the app domain.
        /// </summary>
        static VoteDataProvider()
        {
            Provider voteProvider = SPBConfig.Instance().Providers[VoteDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(voteProvider) as VoteDataProvider;
        }

        /// <summary>
        /// Null if the configured type is not a VoteDataProvider, because of the "as" cast.
        /// </summary>
        public static VoteDataProvider Instance()
        {
            return _defaultInstance;
        }

        #region VoteThread

        /// <summary>
        /// Create sets the new ThreadID and DateCreated on the thread and returns it.
        /// </summary>
        public abstract VoteThread CreateUpdateThread(VoteThread thread, DataProviderAction action);
        public abstract void DeleteThread(int threadID);
        public abstract void UpdateThreadAuditingStatus(List<int> threadIDs, AuditingStatuses auditingStatus);
        public abstract void AddThreadVoterCount(int threadID);

        /// <summary>
        /// The thread with its options, or null.
        /// </summary>
        public abstract VoteThread GetThread(int threadID);

        /// <summary>
        /// At most maxRecords IDs, in the order sortBy gives; no total.
        /// </summary>
        public abstract BlockPagingID GetVoteThreadIDsSortBy(int? presentAreaID, int? ownerID, VoteThreadSortBy sortBy, VoteStatuses? voteStatus,
            PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay, int maxRecords);

        /// <summary>
        /// pageIndex is 1-based, as in every paged read here.
        /// </summary>
        public abstract BlockPagingID GetVoteThreadIDsForAdmin(int? presentAreaID, int? ownerID, int? userID, string subjectKeywords,
            AuditingStatusesForDisplay? auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex);
        /// <summary>
        /// These reads, like the admin read, take maxRecords, pageSize and pageIndex. presentAreaID
        /// is optional here but required by GetOwnerVoteThreadIDs.
        /// </summary>
        public abstract BlockPagingID GetUserVoteThreadIDs(int? presentAreaID, int userID, VoteScopes? scope,
            PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay,
            bool readFromWriteDB, int maxRecords, int pageSize, int pageIndex);
        public abstract BlockPagingID GetOwnerVoteThreadIDs(int presentAreaID, int ownerID,
            PrivacyStatusesForDisplay? privacyStatusForDisplay, AuditingStatusesForDisplay? auditingStatusForDisplay,
            bool readFromWriteDB, int maxRecords, int pageSize, int pageIndex);

        /// <summary>
        /// Create sets the new OptionID on the option.
        /// </summary>
        public abstract void CreateUpdateVoteOption(VoteOption option, DataProviderAction action);

        #endregion

        #region VoteComment

        public abstract void CreateComment(VoteComment comment);
        public abstract void UpdateCommentAuditingStatus(List<int> commentIDs, AuditingStatuses auditingStatus);
        public abstract void DeleteComment(int commentID, int threadID);
        public abstract VoteComment GetVoteComment(int commentID);
        public abstract BlockPagingID GetVoteCommentIDsForAdmin(int? presentAreaID, int? ownerID, int? userID, string bodyKeywords,
            AuditingStatusesForDisplay? auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex);

        /// <summary>
        /// The comments on the threads of a thread owner.
        /// </summary>
        public abstract BlockPagingID GetVoteCommentIDs(int threadOwnerID, AuditingStatusesForDisplay auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex);
        /// <summary>
        /// Unlike the other comment reads, this one requires the auditing filter and takes the
        /// thread ID as its last argument.
        /// </summary>
        public abstract BlockPagingID GetVoteCommentIDsOfThread(AuditingStatusesForDisplay auditingStatusForDisplay, int maxRecords, int pageSize, int pageIndex, int threadID);

        #endregion

        #region VoteRecord

        /// <summary>
        /// Stores the records and sets each one's RecordID.
        /// </summary>
        public abstract void Vote(IList<VoteRecord> records);
        public abstract List<int> GetAllVoterIDs(int threadID);
        /// <summary>
        /// Returns the vote records of the page themselves, not a block of IDs as the thread and
        /// comment reads do.
        /// </summary>
        public abstract BlockPagingData<VoteRecord> GetVoteRecordsOfOption(int optionID, int maxRecords, int pageSize, int pageIndex);

        #endregion

        #region User data, sections, counts and statistics

        /// <summary>
        /// DeleteSection and GetSection identify a section by presentAreaID and ownerID, not by
        /// SectionID.
        /// </summary>
        public abstract void CreateUserData(VoteUserData userData);
        public abstract VoteUserData GetUserData(int userID);
        public abstract void DeleteUserData(int userID);
        public abstract void CreateSection(VoteSection section);
        public abstract void DeleteSection(int presentAreaID, int ownerID);
        public abstract VoteSection GetSection(int presentAreaID, int ownerID);

        /// <summary>
        /// Adds each thread's (key) new web views (value) to its view counts.
        /// </summary>
        public abstract void SaveVoteThreadCounterQueue(Dictionary<int, int> webViewCounts);

        /// <summary>
        /// Recounts the threads of each section by its SectionID.
        /// </summary>
        public abstract void ExecVoteSectionResetStatistics(List<int> sectionIDs);
        public abstract void DeleteUserAndReassignContent(int userID, string reassignUserName);

        /// <summary>
        /// Closes the votes past their end date and recounts the members' vote data and the
        /// sections.
        /// </summary>
        public abstract void ExecuteStatistics();
        public abstract Dictionary<VoteManageableCounts, int> GetManageableCounts();

        #endregion

        #region Populate helpers

        /// <summary>
        /// Reads the columns spb_VoteThread_CreateUpdateDelete writes, plus ThreadID, DateCreated
        /// and the serialized extra properties; not the options.
        /// </summary>
        protected static VoteThread PopulateVoteThreadFromIDataReader(IDataReader dr)
        {
            // Columns are read by name, so their order in the reader does not matter, but every
            // listed name must be present in the row.
            VoteThread thread = new VoteThread();
            // Convert.ToInt32 throws InvalidCastException on DBNull, so the integer, enum, bool
            // and date columns read here must not be NULL.
            thread.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            thread.OwnerID = Convert.ToInt32(dr["OwnerID"]);
            thread.PresentAreaID = Convert.ToInt32(dr["PresentAreaID"]);
            // Convert.ToString turns DBNull into an empty string, so a NULL Owner, Author,
            // Subject, Body or UserHostAddress comes back as "" rather than null.
            thread.Owner = Convert.ToString(dr["Owner"]);
            thread.UserID = Convert.ToInt32(dr["UserID"]);
            thread.Author = Convert.ToString(dr["Author"]);
            thread.Subject = Convert.ToString(dr["Subject"]);
            thread.Body = Convert.ToString(dr["Body"]);
            thread.UserHostAddress = Convert.ToString(dr["UserHostAddress"]);
            // The enum casts do not check the range: a stored 7 that no AuditingStatuses member
            // has is kept as (AuditingStatuses)7 without error.
            thread.AuditingStatus = (AuditingStatuses)Convert.ToInt32(dr["AuditingStatus"]);
            thread.VoteStaus = (VoteStatuses)Convert.ToInt32(dr["VoteStaus"]);
            // Convert.ToBoolean takes a bit column's bool as it is, or an integer, where any
            // non-zero value gives true.
            thread.IsMultiple = Convert.ToBoolean(dr["IsMultiple"]);
            thread.MaxChooseCount = Convert.ToInt32(dr["MaxChooseCount"]);
            thread.PrivacyStatus = (PrivacyStatuses)Convert.ToInt32(dr["PrivacyStatus"]);
            thread.EndDate = Convert.ToDateTime(dr["EndDate"]);
            thread.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            // The extra properties are read from the same row, so the query behind dr must return
            // them alongside the thread columns.
            thread.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return thread;
        }

        protected static VoteOption PopulateVoteOptionFromIDataReader(IDataReader dr)
        {
            VoteOption option = new VoteOption();
            // ThreadID ties each option to its thread. The thread helper above fills no options,
            // so the caller attaches them.
            option.OptionID = Convert.ToInt32(dr["OptionID"]);
            option.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            option.OptionName = Convert.ToString(dr["OptionName"]);
            return option;
        }

        protected static VoteComment PopulateVoteCommentFromIDataReader(IDataReader dr)
        {
            VoteComment comment = new VoteComment();
            comment.CommentID = Convert.ToInt32(dr["CommentID"]);
            comment.ParentID = Convert.ToInt32(dr["ParentID"]);
            comment.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            comment.PresentAreaID = Convert.ToInt32(dr["PresentAreaID"]);
            comment.ThreadOwnerID = Convert.ToInt32(dr["ThreadOwnerID"]);
            comment.UserID = Convert.ToInt32(dr["UserID"]);
            comment.Author = Convert.ToString(dr["Author"]);
            comment.Body = Convert.ToString(dr["Body"]);
            comment.AuditingStatus = (AuditingStatuses)Convert.ToInt32(dr["AuditingStatus"]);
            comment.UserHostAddress = Convert.ToString(dr["UserHostAddress"]);
            comment.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            // Comments, like threads, take their extra properties from the row. Options, records,
            // user data and sections do not.
            comment.SetSerializerData(CommonDataProvider.PopulateSerializerDataFromIDataReader(dr));
            return comment;
        }

        protected static VoteRecord PopulateVoteRecordFromIDataReader(IDataReader dr)
        {
            VoteRecord record = new VoteRecord();
            record.RecordID = Convert.ToInt32(dr["RecordID"]);
            record.ThreadID = Convert.ToInt32(dr["ThreadID"]);
            record.OptionID = Convert.ToInt32(dr["OptionID"]);
            record.UserID = Convert.ToInt32(dr["UserID"]);
            record.UserDisplayName = Convert.ToString(dr["UserDisplayName"]);
            // The helper copies UserID and UserDisplayName as stored, whatever IsAnonymousVote
            // holds. It blanks nothing for anonymous votes.
            record.IsAnonymousVote = Convert.ToBoolean(dr["IsAnonymousVote"]);
            return record;
        }

        /// <summary>
        /// MostRecentDateCreated stays DateTime.MinValue while the member has no vote (NULL).
        /// </summary>
        protected static VoteUserData PopulateVoteUserDataFromIDataReader(IDataReader dr)
        {
            VoteUserData userData = new VoteUserData();
            userData.UserID = Convert.ToInt32(dr["UserID"]);
            userData.TotalThreadCount = Convert.ToInt32(dr["TotalThreadCount"]);
            userData.OverdueThreadCount = Convert.ToInt32(dr["OverdueThreadCount"]);
            userData.ProgressThreadCount = Convert.ToInt32(dr["ProgressThreadCount"]);
            // Only the date is guarded against NULL. MostRecentThreadID and the three counts go
            // through Convert.ToInt32, so the query must return numbers for them even for a member
            // without a vote. A NULL MostRecentSubject becomes "".
            userData.MostRecentThreadID = Convert.ToInt32(dr["MostRecentThreadID"]);
            userData.MostRecentSubject = Convert.ToString(dr["MostRecentSubject"]);
            // The check has to come before Convert.ToDateTime, which would throw
            // InvalidCastException on DBNull.
            if (dr["MostRecentDateCreated"] != DBNull.Value)
                userData.MostRecentDateCreated = Convert.ToDateTime(dr["MostRecentDateCreated"]);
            return userData;
        }

        protected static VoteSection PopulateVoteSectionFromIDataReader(IDataReader dr)
        {
            VoteSection section = new VoteSection();
            // The three counts are copied as stored. ExecVoteSectionResetStatistics and
            // ExecuteStatistics are the members that recount them in the store.
            section.SectionID = Convert.ToInt32(dr["SectionID"]);
            section.PresentAreaID = Convert.ToInt32(dr["PresentAreaID"]);
            section.OwnerID = Convert.ToInt32(dr["OwnerID"]);
            section.TotalThreadCount = Convert.ToInt32(dr["TotalThreadCount"]);
            section.OverdueThreadCount = Convert.ToInt32(dr["OverdueThreadCount"]);
            section.ProgressThreadCount = Convert.ToInt32(dr["ProgressThreadCount"]);
            return section;
        }

        #endregion
    }
}
