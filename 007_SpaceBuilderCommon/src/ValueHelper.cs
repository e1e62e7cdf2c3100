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
    }
}
