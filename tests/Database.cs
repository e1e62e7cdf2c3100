using System.Data.SqlClient;
using SpaceBuilder.Common;

// The tests share one database, the site's caches and its route table, as the site's requests do;
// they run one after another so that one test's rows and counts don't reach into another's.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SpaceBuilder.Tests
{
    /// <summary>
    /// Runs a test's own SQL through the site's connection string (the SQL Server stand-in).
    /// </summary>
    public static class Database
    {
        public static int Execute(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(SPBConfig.Instance().Providers["UserDataProvider"].ConnectionString))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params SqlParameter[] parameters)
        {
            using (SqlConnection conn = new SqlConnection(SPBConfig.Instance().Providers["UserDataProvider"].ConnectionString))
            {
                SqlCommand cmd = new SqlCommand(sql, conn);
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Stores a user with the given ID and name and returns the ID.
        /// </summary>
        public static int StoreUser(int userID, string userName, UserTypes type = UserTypes.Person)
        {
            Execute("insert into spb_Users (UserID, UserName, UserType, CommonName, Nickname, DatabaseQuota) values (@ID, @Name, @Type, @Name, @Name, 1000)",
                new SqlParameter("@ID", userID), new SqlParameter("@Name", userName), new SqlParameter("@Type", (int)type));
            return userID;
        }
    }
}
