using System.Collections.Generic;
using System.IO;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using Version = Lucene.Net.Util.Version;

namespace SpaceBuilder.LuceneSearch
{
    /// <summary>
    /// The Lucene index of one kind of object: a subclass turns its objects into documents and
    /// says how its index is built.
    /// </summary>
    public abstract class SearchManagerBase<T>
    {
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

        /// <summary>
        /// Builds the index anew in the folder indexPath.
        /// </summary>
        public abstract void InitializeIndex(string indexPath);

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
