// A stand-in for the Lucene.Net 2.9 API (Lucene.Net.Analysis), handing on to Lucene.Net 4.8.
extern alias L48;

using Version = Lucene.Net.Util.Version;

namespace Lucene.Net.Analysis
{
    /// <summary>An analyzer; each one holds the 4.8 analyzer that does the work.</summary>
    public abstract class Analyzer
    {
        internal abstract L48::Lucene.Net.Analysis.Analyzer Inner { get; }
    }

    /// <summary>Splits text at white space and keeps the tokens as they are.</summary>
    public class WhitespaceAnalyzer : Analyzer
    {
        private readonly L48::Lucene.Net.Analysis.Analyzer inner =
            new L48::Lucene.Net.Analysis.Core.WhitespaceAnalyzer(Version.L48Version);

        internal override L48::Lucene.Net.Analysis.Analyzer Inner { get { return inner; } }
    }
}

namespace Lucene.Net.Analysis.Standard
{
    /// <summary>Splits text with the standard tokenizer, lower-cases it and drops English stop words.</summary>
    public class StandardAnalyzer : Analyzer
    {
        private readonly L48::Lucene.Net.Analysis.Analyzer inner;

        public StandardAnalyzer(Version matchVersion)
        {
            inner = new L48::Lucene.Net.Analysis.Standard.StandardAnalyzer(Version.L48Version);
        }

        internal override L48::Lucene.Net.Analysis.Analyzer Inner { get { return inner; } }
    }
}
