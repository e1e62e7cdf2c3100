/*
 * Builds and runs full-text searches over photo threads in a Lucene index, and also fills that
 * index and maps records to and from it. One shared instance, created on first use, is bound to
 * the "Photo" index directory. Search turns a PhotoFullTextQuery into two parts and passes both,
 * with a sort and paging values, to the base class Search. The first part is a scoring
 * BooleanQuery of category, keyword, tag and author clauses. The second is a non-scoring filter on
 * owner and privacy. InitializeIndex writes every publicly displayable thread into the index page
 * by page, and ConvertObjToDocument and ConvertDocumentToObj define the field layout that both
 * paths depend on.
 */
using System;
using System.Collections.Generic;
using Lucene.Net.Documents;
using SpaceBuilder.Common;
using SpaceBuilder.Photo;
using SpaceBuilder.Utils;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis;
using Lucene.Net.QueryParsers;
using System.IO;
using System.Text;
using Version = Lucene.Net.Util.Version;

namespace SpaceBuilder.LuceneSearch
{
    public class PhotoSearchManager : SearchManagerBase<PhotoThread>
    {
        /// <summary>
        /// Relative directory name handed to the base constructor when the single instance is
        /// created.
        /// </summary>
        private static readonly string photoIndexFileDirectory = "Photo";

        /// <summary>
        /// volatile makes sure a thread that sees a non-null value on the unlocked first check also
        /// sees a fully constructed instance.
        /// </summary>
        private static volatile PhotoSearchManager _self = null;
        private static readonly object lockObject = new object();

        private PhotoSearchManager(string indexFileDirectory)
            : base(indexFileDirectory)
        {
        }

        public static PhotoSearchManager Instance()
        {
            // Double-checked locking. The outer check skips the lock once the instance exists. The
            // inner check stops two threads that both saw null from each creating an instance.
            if (_self == null)
            {
                lock (lockObject)
                {
                    if (_self == null)
                    {
                        _self = new PhotoSearchManager(photoIndexFileDirectory);
                    }
                }
            }
            return _self;
        }

        public SearchResultDataSet<PhotoThread> Search(PhotoFullTextQuery query)
        {
            // Without index files there is nothing to search, so an empty result set is returned
            // instead of querying.
            if (!IsIndexFilesExists)
                return new SearchResultDataSet<PhotoThread>();

            BooleanQuery luceneQuery = new BooleanQuery();
            // Clauses in filterQuery only narrow the results. They are wrapped as a Filter at the
            // end, so they never affect relevance scores, while luceneQuery clauses do.
            BooleanQuery filterQuery = new BooleanQuery();

            #region 根据用户名
            // A user ID of zero or less means the search is not limited to one owner.
            if (query.SearchScopeUserID > 0)
            {
                Term fieldTerm = new Term(PhotoIndexFields.UserID, query.SearchScopeUserID.ToString());
                TermQuery userIDQuery = new TermQuery(fieldTerm);
                filterQuery.Add(userIDQuery, BooleanClause.Occur.MUST);
            }
            #endregion

            #region 按频道分类
            if (query.SiteCategoryID > 0)
            {
                // A descendant search builds a space-separated ID list. Category 5 with children 7
                // and 9 gives "5 7 9". WhitespaceAnalyzer splits that into three SiteCategoryID
                // terms, and the parser's default OR lets any one of them match, while the clause
                // as a whole is still required.
                if (query.IncludeSiteCategoryDescendant)
                {
                    QueryParser queryParser = new QueryParser(CurrentLuceneVersion, PhotoIndexFields.SiteCategoryID, new WhitespaceAnalyzer());
                    List<SiteCategory> childSiteCategories = SiteCategories.Instance(ApplicationIDs.Instance().Photo()).GetAllChilds(query.SiteCategoryID, false);
                    StringBuilder siteCategoryIDsStr = new StringBuilder();
                    siteCategoryIDsStr.Append(query.SiteCategoryID.ToString());
                    // A null child list leaves only the selected category in the string.
                    if (childSiteCategories != null)
                    {
                        foreach (SiteCategory category in childSiteCategories)
                        {
                            siteCategoryIDsStr.Append(" " + category.CategoryID);
                        }
                    }

                    Query q = queryParser.Parse(siteCategoryIDsStr.ToString());
                    luceneQuery.Add(q, BooleanClause.Occur.MUST);

                }
                else
                {
                    // Without descendants, only documents whose stored SiteCategoryID string
                    // equals this exact ID match.
                    Term fieldTerm = new Term(PhotoIndexFields.SiteCategoryID, query.SiteCategoryID.ToString());
                    Query q = new TermQuery(fieldTerm);
                    luceneQuery.Add(q, BooleanClause.Occur.MUST);
                }
            }
            #endregion



            #region 根据是否公开
            if (query.IsPublicFilter)
            {
                // The enum's integer value is used as a string, which matches how
                // ConvertObjToDocument stores PrivacyStatus.
                Term fieldTerm = new Term(PhotoIndexFields.PrivacyStatus, ((int)PrivacyStatuses.Public).ToString());
                TermQuery privacyQuery = new TermQuery(fieldTerm);
                filterQuery.Add(privacyQuery, BooleanClause.Occur.MUST);
            }
            #endregion

            #region keyword
            if (!String.IsNullOrEmpty(query.Keyword))
            {
                Query keywordQuery = null;

                // The keyword is lower-cased and scrubbed, and the result is written back into
                // query.Keyword, so the caller's query object changes. The scrubbed text is then
                // segmented into the form the parser is given.
                query.Keyword = StringUtilsForLucene.LuceneKeywordsScrubber(query.Keyword.ToLower());

                string queryKeyword = SegmentForQueryParser(query.Keyword);

                // Scrubbing can leave nothing behind; in that case no keyword clause is added.
                if (!String.IsNullOrEmpty(query.Keyword))
                {
                    // Four fields are searched. With OR as the default operator, any segmented
                    // word found in any of these fields satisfies the clause.
                    string[] fields = { PhotoIndexFields.Subject, PhotoIndexFields.Body,PhotoIndexFields.Tags,PhotoIndexFields.Author};
                    MultiFieldQueryParser keywordQueryParser = new MultiFieldQueryParser(CurrentLuceneVersion,
                        fields,
                        GetChineseAnalyzerOfUnTokenized());

                    // Lower-cases wildcard and prefix terms so they match the lower-cased values
                    // written at index time.
                    keywordQueryParser.SetLowercaseExpandedTerms(true);

                    keywordQueryParser.SetDefaultOperator(QueryParser.OR_OPERATOR);

                    keywordQuery = keywordQueryParser.Parse(queryKeyword);

                    luceneQuery.Add(keywordQuery, BooleanClause.Occur.MUST);
                }
            }
            #endregion

            #region tag
            if (!String.IsNullOrEmpty(query.TagName))
            {
                // The tag name is split into words that become phrase terms in order.
                // PhraseQuerySlop sets how many position moves between them are still accepted.
                string[] tags = SegmentForPhraseQuery(query.TagName);

                if (tags != null && tags.Length > 0)
                {
                    PhraseQuery phraseQuery = new PhraseQuery();//短语查询,适合于文章，日志 
                    foreach (string value in tags)
                        phraseQuery.Add(new Term(PhotoIndexFields.Tags, value));
                    phraseQuery.SetSlop(PhraseQuerySlop);
                    // A boost of 3 to the power 5, that is 243, makes a tag match dominate the
                    // score next to keyword matches.
                    phraseQuery.SetBoost((float)Math.Pow(3, 5));
                    luceneQuery.Add(phraseQuery, BooleanClause.Occur.MUST);
                }
            }
            #endregion

            #region author
            if (!String.IsNullOrEmpty(query.Author))
            {
                // The author is indexed whole (NOT_ANALYZED, lower-cased), so it is matched whole.
                TermQuery authorQuery = new TermQuery(new Term(PhotoIndexFields.Author, query.Author.ToLower()));
                // The same 243 boost as the tag phrase clause.
                authorQuery.SetBoost((float)Math.Pow(3, 5));
                luceneQuery.Add(authorQuery, BooleanClause.Occur.MUST);
            }
            #endregion
             


            #region
            SortField[] sortFields;
            // DateCreated sorts on ThreadID as an integer in descending order instead of on a date
            // field. Every other value sorts by relevance score.
            switch (query.SortBy)
            {
                case FullTextQueryPhotosSortBy.DateCreated:
                    sortFields = new SortField[] { new SortField(PhotoIndexFields.ThreadID, SortField.INT, true) };
                    break;
                default:
                    sortFields = new SortField[] { SortField.FIELD_SCORE };
                    break;
            }
            #endregion

            // When no owner or privacy clause was added, the filter stays null and the base search
            // runs unfiltered.
            Filter filter = null;
            if (filterQuery.Clauses().Count > 0)
                filter = new QueryWrapperFilter(filterQuery);

            return base.Search(
                luceneQuery,
                filter,
                sortFields,
                query.PageIndex,
                query.PageSize);
        }

        public override void InitializeIndex(string indexPath)
        {
            // A failure to create the directory is rethrown as an ApplicationException with the
            // original exception dropped.
            if (!Directory.Exists(indexPath))
            {
                try
                {
                    Directory.CreateDirectory(indexPath);
                }
                catch
                {
                    throw new ApplicationException(String.Format("create Directory '{0}' failed", PhysicalIndexDirectory));
                }
            }

            int pageSize = 2000;
            bool createIndexForNewWriter = true;   //新建index

            // The first page is fetched before the loop because its TotalRecords is needed to work
            // out the page count.
            PagingDataSet<PhotoThread> threads = PhotoThreads.GetThreadsForAdmin(pageSize, 1, Applications.GetApplication(ApplicationIDs.Instance().Photo()).AuditingStatusForPublicDisplay, -1, string.Empty);

            // For example, 4500 records with pageSize 2000 gives 2.25, which rounds up to 3 pages.
            // With zero records nothing is written.
            int pages = (int)Math.Ceiling(Convert.ToDouble(threads.TotalRecords) / Convert.ToDouble(pageSize));// 待读取页数
            if (threads.TotalRecords > 0)
            {
                for (int pageIndex = 1; pageIndex <= pages; pageIndex++)
                {
                    // Page 1 is already loaded from the call above, so later pages are fetched
                    // only from the second pass on.
                    if (pageIndex != 1) //第二次循环开始读取新的页
                        threads = PhotoThreads.GetThreadsForAdmin(pageSize, pageIndex, Applications.GetApplication(ApplicationIDs.Instance().Photo()).AuditingStatusForPublicDisplay, -1, string.Empty);
                    // Only the first Insert call gets true for its create flag; every later page
                    // is passed false.
                    Insert(threads.Records, indexPath, createIndexForNewWriter);

                    if (createIndexForNewWriter)
                        createIndexForNewWriter = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds a partial PhotoThread from stored fields. A missing or non-numeric integer
        /// field leaves TryParse's 0 in the property.
        /// </summary>
        protected override PhotoThread ConvertDocumentToObj(Document doc)
        {
            PhotoThread thread = new PhotoThread();

            #region for query

            int userID;
            int.TryParse(doc.Get(PhotoIndexFields.UserID), out userID);
            thread.OwnerUserID = userID;


            thread.Author = doc.Get(PhotoIndexFields.Author);

            int threadID;
            int.TryParse(doc.Get(PhotoIndexFields.ThreadID), out threadID);
            thread.ThreadID = threadID;

            thread.Subject = doc.Get(PhotoIndexFields.Subject);

            int userCategoryID;
            int.TryParse(doc.Get(PhotoIndexFields.UserCategoryID), out userCategoryID);
            thread.UserCategoryID = userCategoryID;

            int siteCategoryID;
            int.TryParse(doc.Get(PhotoIndexFields.SiteCategoryID), out siteCategoryID);
            thread.SiteCategoryID = siteCategoryID;

            int auditingStatus = (int)AuditingStatuses.UnAudited_PublicAccessible;
            int.TryParse(doc.Get(PhotoIndexFields.AuditingStatus), out auditingStatus);
            // AuditingStatus is stored as the enum's integer and cast back here.
            thread.AuditingStatus = (AuditingStatuses)auditingStatus;

            // Dates are stored as DateTools strings at day resolution. A missing or unparsable
            // value is ignored, and the property keeps the value the PhotoThread constructor gave
            // it.
            try {
                thread.PostDate = DateTools.StringToDate(doc.Get(PhotoIndexFields.PostDate)); }
            catch { }

            try {
                thread.LastRepliedDate = DateTools.StringToDate(doc.Get(PhotoIndexFields.LastUpdatedDate)); }
            catch { }




            #endregion

            return thread;
        }

        protected override Document ConvertObjToDocument(PhotoThread thread)
        {
            // Returns null for a null thread and for Unaudited or Rejected threads, so no document
            // is produced for them.
            if (thread == null)
                return null;

            if (thread.AuditingStatus == AuditingStatuses.Unaudited || thread.AuditingStatus == AuditingStatuses.Rejected)
                return null;

            Document doc = new Document();

            #region for query

            // NOT_ANALYZED fields are indexed as a single exact term. The TermQuery clauses in
            // Search rely on this for UserID, SiteCategoryID and PrivacyStatus.
            Field field = new Field(PhotoIndexFields.UserID, thread.OwnerUserID.ToString(),
                Field.Store.YES, Field.Index.NOT_ANALYZED);

            doc.Add(field);

            field = new Field(PhotoIndexFields.ThreadID, thread.ThreadID.ToString(),
                Field.Store.YES, Field.Index.NOT_ANALYZED);

            doc.Add(field);


            field = new Field(PhotoIndexFields.Author, thread.Author.ToLower(),
               Field.Store.YES, Field.Index.NOT_ANALYZED);

            doc.Add(field);


            // Subject is analyzed, keeps term vectors and is boosted 2x over Body in keyword
            // matches.
            field = new Field(PhotoIndexFields.Subject, thread.Subject.ToLower(),
                Field.Store.YES, Field.Index.ANALYZED, Field.TermVector.YES);
            field.SetBoost(2.0F);
            doc.Add(field);

            // HTML tags are stripped from the body before it is lower-cased and analyzed, so
            // markup is not indexed.
            field = new Field(PhotoIndexFields.Body, HtmlUtils.StripAllTags(thread.GetBody()).ToLower(),
               Field.Store.YES, Field.Index.ANALYZED, Field.TermVector.YES);
            doc.Add(field);

            field = new Field(PhotoIndexFields.UserCategoryID, thread.UserCategoryID.ToString(),
               Field.Store.YES, Field.Index.NOT_ANALYZED);

            doc.Add(field);

            field = new Field(PhotoIndexFields.SiteCategoryID, thread.SiteCategoryID.ToString(),
               Field.Store.YES, Field.Index.NOT_ANALYZED);

            doc.Add(field);



            // Each tag becomes its own analyzed, boosted Tags field. The tag phrase query in
            // Search runs against these fields.
            if (thread.UserTags != null)
            {
                foreach (string tag in thread.UserTags)
                {
                    field = new Field(PhotoIndexFields.Tags, tag.ToLower(),
                               Field.Store.YES, Field.Index.ANALYZED);
                    field.SetBoost(2.0F);
                    doc.Add(field);
                }
            }

            field = new Field(PhotoIndexFields.PrivacyStatus, ((int)thread.PrivacyStatus).ToString().ToLower(),
                Field.Store.YES, Field.Index.NOT_ANALYZED);

            doc.Add(field);

            field = new Field(PhotoIndexFields.AuditingStatus, ((int)thread.AuditingStatus).ToString(),
                Field.Store.YES, Field.Index.NOT_ANALYZED);

            doc.Add(field);

            // Day resolution drops the time of day, so ConvertDocumentToObj reads back dates only.
            field = new Field(PhotoIndexFields.PostDate, DateTools.DateToString(thread.PostDate, DateTools.Resolution.DAY),
                Field.Store.YES, Field.Index.NOT_ANALYZED);

            doc.Add(field);

            field = new Field(PhotoIndexFields.LastUpdatedDate, DateTools.DateToString(thread.LastRepliedDate, DateTools.Resolution.DAY),
                Field.Store.YES, Field.Index.NOT_ANALYZED);

            doc.Add(field);




            #endregion

            return doc;
        }

    }
}
