// A stand-in for the Lucene.Net 2.9 API (Lucene.Net.Util.Version), handing on to Lucene.Net 4.8.
extern alias L48;

namespace Lucene.Net.Util
{
    /// <summary>The version that parsers and analyzers are asked to behave like. Every value runs as 4.8.</summary>
    public sealed class Version
    {
        public static readonly Version LUCENE_29 = new Version();

        private Version() { }

        internal static L48::Lucene.Net.Util.LuceneVersion L48Version
        {
            get { return L48::Lucene.Net.Util.LuceneVersion.LUCENE_48; }
        }
    }
}
