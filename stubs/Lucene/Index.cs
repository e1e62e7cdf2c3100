// A stand-in for the Lucene.Net 2.9 API (Lucene.Net.Index), handing on to Lucene.Net 4.8.
extern alias L48;

using Lucene.Net.Analysis;
using Lucene.Net.Documents;
using L48Index = L48::Lucene.Net.Index;

namespace Lucene.Net.Index
{
    /// <summary>A word of a field.</summary>
    public class Term
    {
        internal readonly L48Index.Term Inner;

        public Term(string field, string text)
        {
            Inner = new L48Index.Term(field, text);
        }
    }

    /// <summary>Reads an index; here only to tell whether a folder holds one.</summary>
    public abstract class IndexReader
    {
        public static bool IndexExists(Lucene.Net.Store.Directory directory)
        {
            return L48Index.DirectoryReader.IndexExists(directory.Inner);
        }
    }

    /// <summary>
    /// Adds documents to an index: create = true starts a new index (dropping an old one there),
    /// false adds to the one there (and starts one if there is none).
    /// </summary>
    public class IndexWriter
    {
        /// <summary>How many tokens of one field are indexed: all of them.</summary>
        public sealed class MaxFieldLength
        {
            public static readonly MaxFieldLength UNLIMITED = new MaxFieldLength();

            private MaxFieldLength() { }
        }

        private readonly L48Index.IndexWriter inner;

        public IndexWriter(Lucene.Net.Store.Directory directory, Analyzer analyzer, bool create, MaxFieldLength mfl)
        {
            L48Index.IndexWriterConfig config = new L48Index.IndexWriterConfig(Lucene.Net.Util.Version.L48Version, analyzer.Inner);
            config.OpenMode = create ? L48Index.OpenMode.CREATE : L48Index.OpenMode.CREATE_OR_APPEND;
            inner = new L48Index.IndexWriter(directory.Inner, config);
        }

        public void AddDocument(Document doc)
        {
            inner.AddDocument(doc.Inner);
        }

        /// <summary>Merges the index into one segment.</summary>
        public void Optimize()
        {
            inner.ForceMerge(1);
        }

        /// <summary>Commits what was added and releases the index's lock.</summary>
        public void Close()
        {
            inner.Dispose();
        }
    }
}
