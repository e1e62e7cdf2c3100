namespace SpaceBuilder.Utils
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringUtils
    {
        private static readonly string[] sqlInjectionMarks = { ";", "--", "/*", "*/" };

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
