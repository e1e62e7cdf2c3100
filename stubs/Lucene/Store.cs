// A stand-in for the Lucene.Net 2.9 API (Lucene.Net.Store), handing on to Lucene.Net 4.8.
extern alias L48;

using System.IO;

namespace Lucene.Net.Store
{
    /// <summary>Where an index lives; holds the 4.8 directory.</summary>
    public abstract class Directory
    {
        internal readonly L48::Lucene.Net.Store.Directory Inner;

        internal Directory(L48::Lucene.Net.Store.Directory inner) { Inner = inner; }

        public void Close()
        {
            Inner.Dispose();
        }
    }

    /// <summary>An index in a folder of the file system.</summary>
    public class FSDirectory : Directory
    {
        private FSDirectory(L48::Lucene.Net.Store.FSDirectory inner) : base(inner) { }

        public static FSDirectory Open(DirectoryInfo path)
        {
            return new FSDirectory(L48::Lucene.Net.Store.FSDirectory.Open(path));
        }
    }
}
