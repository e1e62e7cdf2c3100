// A stand-in for the Lucene.Net 2.9 API (Lucene.Net.Search), handing on to Lucene.Net 4.8.
extern alias L48;

using System.Collections.Generic;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using L48Search = L48::Lucene.Net.Search;

namespace Lucene.Net.Search
{
    /// <summary>A query; it builds its 4.8 query when it is searched, with the boost set on it.</summary>
    public abstract class Query
    {
        private float boost = 1.0f;

        public void SetBoost(float b)
        {
            boost = b;
        }

        internal abstract L48Search.Query Build();

        internal L48Search.Query ToL48()
        {
            L48Search.Query q = Build();
            if (boost != 1.0f)
                q.Boost = boost;
            return q;
        }
    }

    /// <summary>A query that a 4.8 parser made.</summary>
    internal sealed class ParsedQuery : Query
    {
        private readonly L48Search.Query inner;

        internal ParsedQuery(L48Search.Query inner) { this.inner = inner; }

        internal override L48Search.Query Build()
        {
            return (L48Search.Query)inner.Clone();
        }
    }

    /// <summary>Documents whose field holds the term.</summary>
    public class TermQuery : Query
    {
        private readonly Term term;

        public TermQuery(Term t) { term = t; }

        internal override L48Search.Query Build()
        {
            return new L48Search.TermQuery(term.Inner);
        }
    }

    /// <summary>Every document; what a search with no conditions but a filter asks.</summary>
    public class MatchAllDocsQuery : Query
    {
        internal override L48Search.Query Build()
        {
            return new L48Search.MatchAllDocsQuery();
        }
    }

    /// <summary>Documents whose field holds the terms in order, at most the slop apart.</summary>
    public class PhraseQuery : Query
    {
        private readonly List<Term> terms = new List<Term>();
        private int slop;

        public void Add(Term term)
        {
            terms.Add(term);
        }

        public void SetSlop(int s)
        {
            slop = s;
        }

        internal override L48Search.Query Build()
        {
            L48Search.PhraseQuery q = new L48Search.PhraseQuery();
            foreach (Term t in terms)
                q.Add(t.Inner);
            q.Slop = slop;
            return q;
        }
    }

    /// <summary>A clause of a BooleanQuery.</summary>
    public class BooleanClause
    {
        public sealed class Occur
        {
            public static readonly Occur MUST = new Occur(L48Search.Occur.MUST);
            internal readonly L48Search.Occur Inner;
            private Occur(L48Search.Occur inner) { Inner = inner; }
        }

        internal readonly Query Query;
        internal readonly Occur Occurs;

        public BooleanClause(Query query, Occur occur)
        {
            Query = query;
            Occurs = occur;
        }
    }

    /// <summary>Queries joined by how each must occur.</summary>
    public class BooleanQuery : Query
    {
        private readonly List<BooleanClause> clauses = new List<BooleanClause>();

        public void Add(Query query, BooleanClause.Occur occur)
        {
            clauses.Add(new BooleanClause(query, occur));
        }

        public List<BooleanClause> Clauses()
        {
            return clauses;
        }

        internal override L48Search.Query Build()
        {
            L48Search.BooleanQuery q = new L48Search.BooleanQuery();
            foreach (BooleanClause c in clauses)
                q.Add(c.Query.ToL48(), c.Occurs.Inner);
            return q;
        }
    }

    /// <summary>Narrows a search to a set of documents without scoring them.</summary>
    public abstract class Filter
    {
        internal abstract L48Search.Filter ToL48();
    }

    /// <summary>The documents that a query matches, as a filter.</summary>
    public class QueryWrapperFilter : Filter
    {
        private readonly Query query;

        public QueryWrapperFilter(Query query) { this.query = query; }

        internal override L48Search.Filter ToL48()
        {
            return new L48Search.QueryWrapperFilter(query.ToL48());
        }
    }

    /// <summary>
    /// A sort key. INT sorts a field indexed as the text of whole numbers (as NOT_ANALYZED fields
    /// are) by its number: the 4.8 field cache reads each term's text with its text-to-int parser.
    /// </summary>
    public class SortField
    {
        public const int INT = 4;

        public static readonly SortField FIELD_SCORE = new SortField(L48Search.SortField.FIELD_SCORE);

        internal readonly L48Search.SortField Inner;

        private SortField(L48Search.SortField inner) { Inner = inner; }

        public SortField(string field, int type, bool reverse)
        {
            if (type != INT)
                throw new System.ArgumentException("Only SortField.INT is supported by this stand-in.", "type");
#pragma warning disable 612 // 4.8 marks its text-to-int parser obsolete; it is the one that reads text digits.
            Inner = new L48Search.SortField(field, L48Search.FieldCache.DEFAULT_INT32_PARSER, reverse);
#pragma warning restore 612
        }
    }

    /// <summary>The order of a search's results: by each sort field in turn.</summary>
    public class Sort
    {
        internal readonly L48Search.Sort Inner;

        public Sort(SortField[] fields)
        {
            L48Search.SortField[] inner = new L48Search.SortField[fields.Length];
            for (int i = 0; i < fields.Length; i++)
                inner[i] = fields[i].Inner;
            Inner = new L48Search.Sort(inner);
        }
    }

    /// <summary>One hit: the document number and its score.</summary>
    public class ScoreDoc
    {
        public int doc;
        public float score;

        public ScoreDoc(int doc, float score)
        {
            this.doc = doc;
            this.score = score;
        }
    }

    /// <summary>The hits of a sorted search: how many matched, and the top ones.</summary>
    public class TopFieldDocs
    {
        public int totalHits;
        public ScoreDoc[] scoreDocs;

        internal TopFieldDocs(L48Search.TopFieldDocs inner)
        {
            totalHits = inner.TotalHits;
            scoreDocs = new ScoreDoc[inner.ScoreDocs.Length];
            for (int i = 0; i < scoreDocs.Length; i++)
                scoreDocs[i] = new ScoreDoc(inner.ScoreDocs[i].Doc, inner.ScoreDocs[i].Score);
        }
    }

    /// <summary>Searches an index; it reads the index as it was when the searcher was opened.</summary>
    public class IndexSearcher
    {
        private readonly L48::Lucene.Net.Index.DirectoryReader reader;
        private readonly L48Search.IndexSearcher inner;

        /// <summary>4.8's readers are always read-only, so readOnly changes nothing.</summary>
        public IndexSearcher(Lucene.Net.Store.Directory directory, bool readOnly)
        {
            reader = L48::Lucene.Net.Index.DirectoryReader.Open(directory.Inner);
            inner = new L48Search.IndexSearcher(reader);
        }

        /// <summary>The top n hits of the query among the filter's documents (filter may be null), in the sort's order.</summary>
        public TopFieldDocs Search(Query query, Filter filter, int n, Sort sort)
        {
            L48Search.Filter f = filter == null ? null : filter.ToL48();
            return new TopFieldDocs(inner.Search(query.ToL48(), f, n, sort.Inner, true, false));
        }

        /// <summary>The stored fields of document number i.</summary>
        public Document Doc(int i)
        {
            return new Document(inner.Doc(i));
        }

        public void Close()
        {
            reader.Dispose();
        }
    }
}
