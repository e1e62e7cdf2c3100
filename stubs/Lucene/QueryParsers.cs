// A stand-in for the Lucene.Net 2.9 API (Lucene.Net.QueryParsers), handing on to Lucene.Net 4.8's classic parsers.
extern alias L48;

using Lucene.Net.Analysis;
using Lucene.Net.Search;
using Version = Lucene.Net.Util.Version;
using L48Classic = L48::Lucene.Net.QueryParsers.Classic;

namespace Lucene.Net.QueryParsers
{
    /// <summary>Parses query text ("a b", "field:x", "\"a phrase\"", ...) into a query over a default field.</summary>
    public class QueryParser
    {
        public sealed class Operator
        {
            internal readonly L48Classic.Operator Inner;
            internal Operator(L48Classic.Operator inner) { Inner = inner; }
        }

        public static readonly Operator OR_OPERATOR = new Operator(L48Classic.Operator.OR);

        private readonly L48Classic.QueryParser inner;

        public QueryParser(Version matchVersion, string field, Analyzer analyzer)
            : this(new L48Classic.QueryParser(Version.L48Version, field, analyzer.Inner))
        {
        }

        internal QueryParser(L48Classic.QueryParser inner)
        {
            this.inner = inner;
        }

        /// <summary>Whether wildcard, prefix, fuzzy and range terms are lower-cased.</summary>
        public void SetLowercaseExpandedTerms(bool lowercaseExpandedTerms)
        {
            inner.LowercaseExpandedTerms = lowercaseExpandedTerms;
        }

        /// <summary>How terms without + or - are joined.</summary>
        public void SetDefaultOperator(Operator op)
        {
            inner.DefaultOperator = op.Inner;
        }

        public Query Parse(string query)
        {
            return new ParsedQuery(inner.Parse(query));
        }
    }

    /// <summary>Parses query text with each bare term looked for in every one of the fields.</summary>
    public class MultiFieldQueryParser : QueryParser
    {
        public MultiFieldQueryParser(Version matchVersion, string[] fields, Analyzer analyzer)
            : base(new L48Classic.MultiFieldQueryParser(Version.L48Version, fields, analyzer.Inner))
        {
        }
    }
}
