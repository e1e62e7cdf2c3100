namespace SpaceBuilder.Utils
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringUtils
    {
        private static readonly string[] sqlInjectionMarks = { ";", "--", "/*", "*/" };

        /// <summary>
        /// Removes the characters that XML 1.0 does not allow (control characters other than tab,
        /// line feed and carriage return, lone surrogates, U+FFFE and U+FFFF).
        /// </summary>
        public static string CleanInvalidCharsForXML(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            System.Text.StringBuilder result = new System.Text.StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
                {
                    result.Append(c).Append(text[++i]);
                }
                else if (c == '\t' || c == '\n' || c == '\r' || (c >= 0x20 && c < 0xD800) || (c > 0xDFFF && c < 0xFFFE))
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// The text cut to at most maxLength characters, with the suffix added when it was cut:
        /// Trim("Summer holiday", 9, "...") gives "Summer ho...".
        /// </summary>
        public static string Trim(string text, int maxLength, string suffix)
        {
            if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
                return text;
            return text.Substring(0, maxLength) + suffix;
        }

        /// <summary>
        /// Removes what could end a SQL statement or comment out the rest of it (";", "--", "/*",
        /// "*/") from text that is put into SQL. Quotes are left for the caller to double.
        /// </summary>
        public static string StripSQLInjection(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;

            // Repeated, since a removal can join two halves into a new mark ("-;-" gives "--").
            string stripped;
            do
            {
                stripped = sql;
                foreach (string mark in sqlInjectionMarks)
                    sql = sql.Replace(mark, string.Empty);
            }
            while (sql != stripped);

            return sql;
        }
    }
}
