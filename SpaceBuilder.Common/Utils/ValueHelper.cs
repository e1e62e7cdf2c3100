using System;

namespace SpaceBuilder.Utils
{
    /// <summary>
    /// Limits of SQL Server's value types.
    /// </summary>
    public static class ValueHelper
    {
        /// <summary>
        /// The largest value of SQL Server's int.
        /// </summary>
        public static int GetSqlMaxInt()
        {
            return int.MaxValue;
        }

        /// <summary>
        /// The date moved into the range of SQL Server's datetime (1753-01-01 to 9999-12-31), so
        /// that an unset DateTime.MinValue can be stored.
        /// </summary>
        public static DateTime GetSafeSqlDateTime(DateTime date)
        {
            DateTime min = new DateTime(1753, 1, 1);
            DateTime max = new DateTime(9999, 12, 31, 23, 59, 59);
            return date < min ? min : (date > max ? max : date);
        }
    }
}
