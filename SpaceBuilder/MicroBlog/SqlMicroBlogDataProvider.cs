/*
 * Implements the micro-blog store by calling stored procedures named under the configured database
 * owner. Each method opens its own connection, runs one procedure and closes it, so calls share
 * only the three fields set by the constructor. GetThread, GetTopicIDByTopic and GetUrlInfo read
 * over the read-only connection string, while CreateTopic and CreateUrlInfo write over the
 * writable one. Rows become objects through the base class's Populate methods, so the columns the
 * procedures return must carry the names those methods read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using SpaceBuilder.Common;

namespace SpaceBuilder.MicroBlog
{
    /// <summary>
    /// The micro-blog's store on SQL Server stored procedures. Reads use the read-only connection
    /// string and writes the writable one.
    /// </summary>
    public class SqlMicroBlogDataProvider : MicroBlogDataProvider
    {
        /// <summary>
        /// Prefixed to every procedure name, for example "dbo.spb_MicroBlogThread_Get".
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlMicroBlogDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        public override MicroBlogThread GetThread(int threadID)
        {
            MicroBlogThread thread = null;
            using (SqlConnection cn = new SqlConnection(this.readOnlyConnectionString))
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_MicroBlogThread_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@ThreadID", SqlDbType.Int).Value = threadID;

                cn.Open();
                // CloseConnection closes the connection together with the reader; the later
                // cn.Close then does nothing harmful.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Only the first row is read. With no row the method returns null.
                    if (dr.Read())
                        thread = PopulateThreadFromIDataReader(dr);
                    dr.Close();
                }
                cn.Close();
            }
            return thread;
        }

        public override int GetTopicIDByTopic(string topic)
        {
            using (SqlConnection cn = new SqlConnection(this.readOnlyConnectionString))
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_MicroBlogTopic_GetTopicID", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                // Sized at 128 characters, the same as the topic Body parameter in CreateTopic.
                cmd.Parameters.Add("@Topic", SqlDbType.NVarChar, 128).Value = topic;

                cn.Open();
                object topicID = cmd.ExecuteScalar();
                cn.Close();
                // No row gives null and a NULL column gives DBNull; both become 0, meaning no such
                // topic.
                return topicID == null || topicID == DBNull.Value ? 0 : Convert.ToInt32(topicID);
            }
        }

        public override void CreateTopic(MicroBlogTopic topic)
        {
            using (SqlConnection cn = new SqlConnection(this.writableConnectionString))
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_MicroBlogTopic_Create", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Body", SqlDbType.NVarChar, 128).Value = topic.Body;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = topic.UserID;
                // The procedure writes the stored topic's ID here, whether the topic is new or
                // already existed.
                cmd.Parameters.Add("@TopicID", SqlDbType.Int).Direction = ParameterDirection.Output;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
                // Output values are read only after the command has run. A NULL output would make
                // Convert.ToInt32 throw.
                topic.TopicID = Convert.ToInt32(cmd.Parameters["@TopicID"].Value);
            }
        }

        public override UrlInfo GetUrlInfo(string alias)
        {
            UrlInfo urlInfo = null;
            using (SqlConnection cn = new SqlConnection(this.readOnlyConnectionString))
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_ShortUrl_Get", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Alias", SqlDbType.VarChar, 16).Value = alias;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    if (dr.Read())
                        urlInfo = PopulateUrlInfoFromIDataReader(dr);
                    dr.Close();
                }
                cn.Close();
            }
            return urlInfo;
        }

        public override UrlInfo CreateUrlInfo(UrlInfo urlInfo)
        {
            UrlInfo stored = null;
            using (SqlConnection cn = new SqlConnection(this.writableConnectionString))
            {
                SqlCommand cmd = new SqlCommand(this.databaseOwner + ".spb_ShortUrl_Create", cn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Add("@Alias", SqlDbType.VarChar, 16).Value = urlInfo.Alias;
                cmd.Parameters.Add("@URL", SqlDbType.NVarChar, 2048).Value = urlInfo.URL;
                // A null field is sent as DBNull.Value so the procedure receives SQL NULL; a plain
                // null Value would send no value at all.
                cmd.Parameters.Add("@UrlSalt", SqlDbType.VarChar, 16).Value = (object)urlInfo.UrlSalt ?? DBNull.Value;
                cmd.Parameters.Add("@MediaType", SqlDbType.Int).Value = (int)urlInfo.MediaType;
                cmd.Parameters.Add("@ThumbnailUrl", SqlDbType.NVarChar, 2048).Value = (object)urlInfo.ThumbnailUrl ?? DBNull.Value;
                cmd.Parameters.Add("@PlayUrl", SqlDbType.NVarChar, 2048).Value = (object)urlInfo.PlayUrl ?? DBNull.Value;

                cn.Open();
                // The procedure returns the stored row, which is the earlier row when the URL was
                // already stored, so the caller should use the returned link rather than its own
                // alias.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // If no row comes back, the method returns null.
                    if (dr.Read())
                        stored = PopulateUrlInfoFromIDataReader(dr);
                    dr.Close();
                }
                cn.Close();
            }
            return stored;
        }
    }
}
