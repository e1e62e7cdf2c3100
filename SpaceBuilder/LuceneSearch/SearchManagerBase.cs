using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using SpaceBuilder.Utils;
using Version = Lucene.Net.Util.Version;

namespace SpaceBuilder.LuceneSearch
{
    /// <summary>
    /// The Lucene index of one kind of object: a subclass turns its objects into documents and
    /// says how its index is built. The index searched is App_Data/IndexFiles/{IndexFileDirectory}
    /// under the site root. Text fields are indexed with the standard analyzer (words, and each
    /// Chinese character on its own, lower-cased); query text is cut the same way
    /// (SegmentForQueryParser) and parsed with an analyzer that only splits at the spaces put
    /// between the pieces.
    /// </summary>
    public abstract class SearchManagerBase<T>
    {
        /// <summary>
        /// A Chinese character, or a run of other letters, digits and underscores.
        /// </summary>
        private static readonly Regex segments = new Regex(@"\p{IsCJKUnifiedIdeographs}|[\w-[\p{IsCJKUnifiedIdeographs}]]+", RegexOptions.Compiled);

        private readonly string indexFileDirectory;

        protected SearchManagerBase(string indexFileDirectory)
        {
            this.indexFileDirectory = indexFileDirectory;
        }

        /// <summary>
        /// The folder of the index, under the site's index folder.
        /// </summary>
        public string IndexFileDirectory
        {
            get { return indexFileDirectory; }
        }

        public string PhysicalIndexDirectory
        {
            get { return WebUtils.GetPhysicalFilePath("~/App_Data/IndexFiles/" + IndexFileDirectory, true); }
        }

        protected bool IsIndexFilesExists
        {
            get
            {
                if (!System.IO.Directory.Exists(PhysicalIndexDirectory))
                    return false;
                FSDirectory directory = FSDirectory.Open(new DirectoryInfo(PhysicalIndexDirectory));
                try
                {
                    return IndexReader.IndexExists(directory);
                }
                finally
                {
                    directory.Close();
                }
            }
        }

        protected Version CurrentLuceneVersion
        {
            get { return Version.LUCENE_29; }
        }

        /// <summary>
        /// How many positions apart the words of a phrase search may be.
        /// </summary>
        protected int PhraseQuerySlop
        {
            get { return 2; }
        }

        /// <summary>
        /// The analyzer of query text that SegmentForQueryParser has cut already.
        /// </summary>
        protected Analyzer GetChineseAnalyzerOfUnTokenized()
        {
            return new WhitespaceAnalyzer();
        }

        /// <summary>
        /// The text's pieces as the index holds them, joined by spaces.
        /// </summary>
        protected string SegmentForQueryParser(string text)
        {
            return string.Join(" ", SegmentForPhraseQuery(text));
        }

        /// <summary>
        /// The text's pieces as the index holds them, in order.
        /// </summary>
        protected string[] SegmentForPhraseQuery(string text)
        {
            List<string> pieces = new List<string>();
            foreach (Match match in segments.Matches(text ?? string.Empty))
                pieces.Add(match.Value.ToLower());
            return pieces.ToArray();
        }

        /// <summary>
        /// Page pageIndex (from 1) of the objects that the query finds among the filter's (null:
        /// all), in the sort's order. A query without conditions finds every object.
        /// </summary>
        protected SearchResultDataSet<T> Search(Query query, Filter filter, SortField[] sortFields, int pageIndex, int pageSize)
        {
            BooleanQuery booleanQuery = query as BooleanQuery;
            if (booleanQuery != null && booleanQuery.Clauses().Count == 0)
                query = new MatchAllDocsQuery();

            FSDirectory directory = FSDirectory.Open(new DirectoryInfo(PhysicalIndexDirectory));
            IndexSearcher searcher = new IndexSearcher(directory, true);
            try
            {
                TopFieldDocs hits = searcher.Search(query, filter, Math.Max(1, pageIndex * pageSize), new Sort(sortFields));
                List<T> records = new List<T>();
                for (int i = (pageIndex - 1) * pageSize; i < hits.scoreDocs.Length; i++)
                    records.Add(ConvertDocumentToObj(searcher.Doc(hits.scoreDocs[i].doc)));

                return new SearchResultDataSet<T>(records) { PageIndex = pageIndex, PageSize = pageSize, TotalRecords = hits.totalHits };
            }
            finally
            {
                searcher.Close();
                directory.Close();
            }
        }

        /// <summary>
        /// Builds the index anew in the folder indexPath.
        /// </summary>
        public abstract void InitializeIndex(string indexPath);

        /// <summary>
        /// The object a found document stands for; managers whose index is searched through
        /// Search give it.
        /// </summary>
        protected virtual T ConvertDocumentToObj(Document doc)
        {
            throw new NotSupportedException(GetType().Name + " does not read objects from its documents.");
        }

        /// <summary>
        /// The document of an object; null for an object that is not to be indexed.
        /// </summary>
        protected abstract Document ConvertObjToDocument(T obj);

        /// <summary>
        /// Adds the objects' documents to the index in indexPath; create starts a new index there.
        /// </summary>
        protected void Insert(IEnumerable<T> objs, string indexPath, bool create)
        {
            FSDirectory directory = FSDirectory.Open(new DirectoryInfo(indexPath));
            IndexWriter writer = new IndexWriter(directory, new StandardAnalyzer(Version.LUCENE_29), create, IndexWriter.MaxFieldLength.UNLIMITED);
            try
            {
                foreach (T obj in objs)
                {
                    Document doc = ConvertObjToDocument(obj);
                    if (doc != null)
                        writer.AddDocument(doc);
                }
                writer.Optimize();
            }
            finally
            {
                writer.Close();
                directory.Close();
            }
        }
    }
}
