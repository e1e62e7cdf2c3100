/*
 * Builds and feeds the share index. Instance gives the single manager, bound to the "Share"
 * folder. InitializeIndex pages through the IDs of publicly shown shares, loads each share and
 * hands each page to the base class's Insert. Per share, ConvertObjToDocument decides which fields
 * are stored and searchable. Insert gets true for the first page and false for later ones, so
 * pages must be inserted in order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lucene.Net.Documents;
using SpaceBuilder.Common;
using SpaceBuilder.Share;
using SpaceBuilder.Utils;

namespace SpaceBuilder.LuceneSearch
{
    /// <summary>
    /// The full-text index of the site's shares.
    /// </summary>
    public class ShareSearchManager : SearchManagerBase<ShareThread>
    {
        /// <summary>
        /// The folder of the share index, under the site's index folder.
        /// </summary>
        public static readonly string shareIndexFileDirectory = "Share";

        /// <summary>
        /// volatile makes a thread that skips the lock in Instance see a fully built manager.
        /// </summary>
        private static volatile ShareSearchManager _self = null;
        private static readonly object lockObject = new object();

        /// <summary>
        /// Private, so Instance is the only way to get a manager.
        /// </summary>
        private ShareSearchManager(string indexFileDirectory)
            : base(indexFileDirectory)
        {
        }

        public static ShareSearchManager Instance()
        {
            // Once set, callers return without taking the lock.
            if (_self == null)
            {
                lock (lockObject)
                {
                    // Checked again inside the lock, because another thread may have built the
                    // manager while this one waited.
                    if (_self == null)
                        _self = new ShareSearchManager(shareIndexFileDirectory);
                }
            }
            return _self;
        }

        /// <summary>
        /// Builds the index anew in indexPath from every share the public sees, read in pages of
        /// 2000; with no such share the folder is left as it is.
        /// </summary>
        public override void InitializeIndex(string indexPath)
        {
            // Any failure to create the folder surfaces as an ApplicationException that names the
            // path.
            if (!Directory.Exists(indexPath))
            {
                try
                {
                    Directory.CreateDirectory(indexPath);
                }
                catch
                {
                    throw new ApplicationException(String.Format("create Directory '{0}' failed", indexPath));
                }
            }

            int pageSize = 2000;
            AuditingStatusesForDisplay? publicDisplay = Applications.GetApplication(ApplicationIDs.Instance().Share()).AuditingStatusForPublicDisplay;
            // The first page is fetched before the loop because its TotalRecords gives the page
            // count.
            BlockPagingID threadIDs = ShareDataProvider.Instance().GetThreadIDsForAdmin(ValueHelper.GetSqlMaxInt(), pageSize, 1, publicDisplay, -1, string.Empty);
            // For example, 4500 shares give 4500 / 2000 = 2.25, rounded up to 3 pages. With 0
            // shares there are 0 pages, so Insert is never called.
            int pages = (int)Math.Ceiling((double)threadIDs.TotalRecords / pageSize);

            for (int pageIndex = 1; pageIndex <= pages; pageIndex++)
            {
                // Page 1 is already in threadIDs from the fetch above.
                if (pageIndex != 1)
                    threadIDs = ShareDataProvider.Instance().GetThreadIDsForAdmin(ValueHelper.GetSqlMaxInt(), pageSize, pageIndex, publicDisplay, -1, string.Empty);

                List<ShareThread> threads = new List<ShareThread>();
                foreach (int threadID in threadIDs.GetAll())
                {
                    ShareThread thread = ShareThreads.GetThread(threadID, true);
                    // A share that can no longer be loaded comes back null and is left out of the
                    // page.
                    if (thread != null)
                        threads.Add(thread);
                }
                // true only on the first page.
                Insert(threads, indexPath, pageIndex == 1);
            }
        }

        protected override Document ConvertObjToDocument(ShareThread thread)
        {
            Document doc = new Document();
            // IDs and codes are stored whole, not analyzed, so they match only exact terms.
            doc.Add(new Field(ShareIndexFields.ThreadID, thread.ThreadID.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            doc.Add(new Field(ShareIndexFields.UserID, thread.UserID.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            // The author is lower-cased and kept whole, so a query on it must be lower-case too.
            doc.Add(new Field(ShareIndexFields.Author, thread.Author.ToLower(), Field.Store.YES, Field.Index.NOT_ANALYZED));

            Field field = new Field(ShareIndexFields.Subject, thread.Subject.ToLower(), Field.Store.YES, Field.Index.ANALYZED, Field.TermVector.YES);
            // A boost of 2.0 weighs subject matches above body matches.
            field.SetBoost(2.0F);
            doc.Add(field);
            // Markup is stripped from the body before it is lower-cased and analyzed.
            doc.Add(new Field(ShareIndexFields.Body, HtmlScrubber.Clean(thread.Body, true, false).ToLower(), Field.Store.YES, Field.Index.ANALYZED, Field.TermVector.YES));

            doc.Add(new Field(ShareIndexFields.URL, thread.URL, Field.Store.YES, Field.Index.NOT_ANALYZED));
            doc.Add(new Field(ShareIndexFields.SiteCategoryID, thread.SiteCategoryID.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            // Enums are stored as their integer values.
            doc.Add(new Field(ShareIndexFields.MediaType, ((int)thread.MediaType).ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            doc.Add(new Field(ShareIndexFields.ApplicationID, thread.ApplicationID.ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            doc.Add(new Field(ShareIndexFields.PrivacyStatus, ((int)thread.PrivacyStatus).ToString(), Field.Store.YES, Field.Index.NOT_ANALYZED));
            // Day resolution stores the date as an eight-digit year-month-day string, so range
            // queries compare dates as strings.
            doc.Add(new Field(ShareIndexFields.DateCreated, DateTools.DateToString(thread.DateCreated, DateTools.Resolution.DAY), Field.Store.YES, Field.Index.NOT_ANALYZED));
            return doc;
        }
    }
}
