using System.Text.RegularExpressions;

namespace SpaceBuilder.LuceneSearch
{
    /// <summary>
    /// Text made safe for Lucene's query parser.
    /// </summary>
    public static class StringUtilsForLucene
    {
        private static readonly Regex syntax = new Regex(@"[+\-&|!(){}\[\]^""~*?:\\/]", RegexOptions.Compiled);

        /// <summary>
        /// The keywords with the query syntax characters (+ - &amp; | ! ( ) { } [ ] ^ " ~ * ? : \ /)
        /// turned into spaces, so each is searched as a plain word.
        /// </summary>
        public static string LuceneKeywordsScrubber(string keywords)
        {
            return string.IsNullOrEmpty(keywords) ? keywords : syntax.Replace(keywords, " ").Trim();
        }
    }
}
