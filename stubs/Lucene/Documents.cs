// A stand-in for the Lucene.Net 2.9 API (Lucene.Net.Documents), handing on to Lucene.Net 4.8.
extern alias L48;

using System;
using L48Documents = L48::Lucene.Net.Documents;

namespace Lucene.Net.Documents
{
    /// <summary>A document: a list of fields, held as a 4.8 document.</summary>
    public class Document
    {
        internal readonly L48Documents.Document Inner;

        public Document() : this(new L48Documents.Document()) { }

        internal Document(L48Documents.Document inner) { Inner = inner; }

        public void Add(Field field)
        {
            Inner.Add(field.Inner);
        }

        /// <summary>The stored value of the first field of that name, or null.</summary>
        public string Get(string name)
        {
            return Inner.Get(name);
        }
    }

    /// <summary>
    /// A field as 2.9 builds it: stored or not; indexed whole (NOT_ANALYZED) or through the analyzer
    /// (ANALYZED); with term vectors when asked. As in 2.9, every indexed field keeps positions and
    /// norms, so phrase queries and index-time boosts work on either kind.
    /// </summary>
    public class Field
    {
        public sealed class Store
        {
            public static readonly Store YES = new Store(true);
            internal readonly bool Stored;
            private Store(bool stored) { Stored = stored; }
        }

        public sealed class Index
        {
            public static readonly Index ANALYZED = new Index(true);
            public static readonly Index NOT_ANALYZED = new Index(false);
            internal readonly bool Tokenized;
            private Index(bool tokenized) { Tokenized = tokenized; }
        }

        public sealed class TermVector
        {
            public static readonly TermVector YES = new TermVector(true);
            internal readonly bool Stored;
            private TermVector(bool stored) { Stored = stored; }
        }

        internal readonly L48Documents.Field Inner;

        public Field(string name, string value, Store store, Index index)
            : this(name, value, store, index, null)
        {
        }

        public Field(string name, string value, Store store, Index index, TermVector termVector)
        {
            L48Documents.FieldType type = new L48Documents.FieldType();
            type.IsStored = store.Stored;
            type.IsIndexed = true;
            type.IsTokenized = index.Tokenized;
            type.OmitNorms = false;
            type.IndexOptions = L48::Lucene.Net.Index.IndexOptions.DOCS_AND_FREQS_AND_POSITIONS;
            type.StoreTermVectors = termVector != null && termVector.Stored;
            type.Freeze();

            Inner = new L48Documents.Field(name, value, type);
        }

        /// <summary>The index-time boost, folded into the field's norm.</summary>
        public void SetBoost(float boost)
        {
            Inner.Boost = boost;
        }
    }

    /// <summary>Dates as sortable strings (yyyyMMdd... in UTC, cut to the resolution).</summary>
    public static class DateTools
    {
        public sealed class Resolution
        {
            public static readonly Resolution DAY = new Resolution(L48Documents.DateResolution.DAY);
            internal readonly L48Documents.DateResolution Inner;
            private Resolution(L48Documents.DateResolution inner) { Inner = inner; }
        }

        public static string DateToString(DateTime date, Resolution resolution)
        {
            return L48Documents.DateTools.DateToString(date, resolution.Inner);
        }

        public static DateTime StringToDate(string dateString)
        {
            return L48Documents.DateTools.StringToDate(dateString);
        }
    }
}
