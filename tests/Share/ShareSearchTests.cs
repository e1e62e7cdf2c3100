/*
 * Builds a Lucene index of the site's shares in a fresh temporary folder and queries it directly.
 * The queries confirm that a stored share is indexed under its URL, thread ID, body text and user.
 */
using System.IO;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using SpaceBuilder.LuceneSearch;
using SpaceBuilder.Share;
using Xunit;

namespace SpaceBuilder.Tests.Share
{
    public class ShareSearchTests
    {
        [Fact]
        public void InitializeIndexIndexesTheSitesShares()
        {
            ShareThread thread = Shares.CreateThread("s9-idx-1", 9095);
            // The GUID in the folder name keeps each run's index apart from the others.
            string indexPath = Path.Combine(Path.GetTempPath(), "s9-share-index-" + System.Guid.NewGuid().ToString("N"));

            new ShareSearchTypeSettings().InitializeIndex(indexPath);

            FSDirectory directory = FSDirectory.Open(new DirectoryInfo(indexPath));
            Assert.True(IndexReader.IndexExists(directory));
            IndexSearcher searcher = new IndexSearcher(directory, true);
            // An exact term query on the URL field must hit exactly one document, and that
            // document must carry the share's thread ID.
            TopFieldDocs hits = searcher.Search(new TermQuery(new Term(ShareIndexFields.URL, thread.URL)), null, 10, new Sort(new[] { SortField.FIELD_SCORE }));
            Assert.Equal(1, hits.totalHits);
            Assert.Equal(thread.ThreadID.ToString(), searcher.Doc(hits.scoreDocs[0].doc).Get(ShareIndexFields.ThreadID));
            // The body term is filtered to documents whose UserID field is 9095, the creator
            // above, and one hit is expected.
            Assert.Equal(1, searcher.Search(new TermQuery(new Term(ShareIndexFields.Body, "s9")), new QueryWrapperFilter(new TermQuery(new Term(ShareIndexFields.UserID, "9095"))), 10, new Sort(new[] { SortField.FIELD_SCORE })).totalHits);
            // Searcher and directory are closed before the folder is deleted recursively.
            searcher.Close();
            directory.Close();
            System.IO.Directory.Delete(indexPath, true);
        }
    }
}
