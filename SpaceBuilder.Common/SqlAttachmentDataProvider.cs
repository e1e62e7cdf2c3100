/*
 * Stores the attachment records of one application through SQL Server stored procedures.
 * CreateCommand starts every command with the instance's applicationKey as @ApplicationKey, so
 * each procedure is told whose rows are meant. ReadIDs runs any of them that returns a column of
 * integer IDs. Changes use the writable connection string and queries the read-only one, and each
 * call opens and closes its own connection. Creating an attachment fills its AttachmentID from an
 * output parameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Attachment records on SQL Server stored procedures. One instance serves one application's
    /// attachment manager: every call is scoped to its applicationKey, which marks its rows.
    /// </summary>
    public class SqlAttachmentDataProvider : AttachmentDataProvider
    {
        /// <summary>
        /// Schema owner that CreateCommand puts in front of each procedure name.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;
        /// <summary>
        /// Set once by the constructor and sent with every procedure call of the instance.
        /// </summary>
        private string applicationKey;

        public SqlAttachmentDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString, string applicationKey)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
            this.applicationKey = applicationKey;
        }

        #region Private methods to get connection
        /// <summary>
        /// Only constructs the connection. A string SqlConnection rejects becomes an SPBException
        /// of the data-provider type; connection failures appear later, at Open.
        /// </summary>
        private SqlConnection GetWritableConnection()
        {
            try
            {
                return new SqlConnection(this.writableConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(),
                    "SQL Connection String is invalid.");
            }
        }

        /// <summary>
        /// The same wrapping, for the read-only string used by the queries.
        /// </summary>
        private SqlConnection GetReadOnlyConnection()
        {
            try
            {
                return new SqlConnection(this.readOnlyConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(),
                    "SQL Connection String is invalid.");
            }
        }
        #endregion

        /// <summary>
        /// A command on the procedure with the application's key as its first parameter.
        /// </summary>
        private SqlCommand CreateCommand(string procedureName, SqlConnection cn)
        {
            // Every procedure call of this class is built here, so none goes out without the
            // application key. Each caller then adds its own parameters after it.
            SqlCommand cmd = new SqlCommand(this.databaseOwner + "." + procedureName, cn);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Parameters.Add("@ApplicationKey", SqlDbType.NVarChar, 64).Value = this.applicationKey;
            return cmd;
        }

        public override void CreateAttachment(Attachment attachment)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                SqlCommand cmd = CreateCommand("spb_Attachment_Create", cn);
                // The procedure fills this output with the new row's ID, copied into the object
                // after execution.
                cmd.Parameters.Add("@AttachmentID", SqlDbType.Int).Direction = ParameterDirection.Output;
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = attachment.UserID;
                cmd.Parameters.Add("@AssociateID", SqlDbType.Int).Value = attachment.AssociateID;
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = attachment.OwnerID;
                cmd.Parameters.Add("@FileName", SqlDbType.NVarChar, 256).Value = attachment.FileName;
                // A null content type or storage provider name is sent as an empty string;
                // FileName is sent as given.
                cmd.Parameters.Add("@ContentType", SqlDbType.NVarChar, 128).Value = attachment.ContentType ?? string.Empty;
                cmd.Parameters.Add("@ContentSize", SqlDbType.Int).Value = attachment.ContentSize;
                cmd.Parameters.Add("@Width", SqlDbType.Int).Value = attachment.Width;
                cmd.Parameters.Add("@Height", SqlDbType.Int).Value = attachment.Height;
                cmd.Parameters.Add("@IsRemote", SqlDbType.Bit).Value = attachment.IsRemote;
                cmd.Parameters.Add("@StorageProviderName", SqlDbType.NVarChar, 64).Value = attachment.StorageProviderName ?? string.Empty;
                cmd.Parameters.Add("@DateCreated", SqlDbType.DateTime).Value = attachment.DateCreated;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();

                // Reading the output after Close works because ExecuteNonQuery fills output
                // parameters when it returns.
                attachment.AttachmentID = Convert.ToInt32(cmd.Parameters["@AttachmentID"].Value);
            }
        }

        public override void DeleteAttachment(int attachmentID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // Only the record goes through this call; nothing in this method touches a stored
                // file.
                SqlCommand cmd = CreateCommand("spb_Attachment_Delete", cn);
                cmd.Parameters.Add("@AttachmentID", SqlDbType.Int).Value = attachmentID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        /// <summary>
        /// Null when the application has no such attachment.
        /// </summary>
        public override Attachment GetAttachment(int attachmentID)
        {
            Attachment attachment = null;
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_Attachment_Get", cn);
                cmd.Parameters.Add("@AttachmentID", SqlDbType.Int).Value = attachmentID;

                cn.Open();
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    // Only the first row is mapped; with none, the result stays null.
                    if (dr.Read())
                        attachment = PopulateAttachmentFromIDataReader(dr);
                    dr.Close();
                }
                cn.Close();
            }
            return attachment;
        }

        public override void UpdateAssociateIDOfAttachment(int attachmentID, int associateID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // Changes the associate ID of just this attachment, under this application's key.
                SqlCommand cmd = CreateCommand("spb_Attachment_UpdateAssociateID", cn);
                cmd.Parameters.Add("@AttachmentID", SqlDbType.Int).Value = attachmentID;
                cmd.Parameters.Add("@AssociateID", SqlDbType.Int).Value = associateID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        public override void DeleteAttachmentsByAssociateID(int associateID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // Removes the records of every attachment with this associate ID under the
                // application key.
                SqlCommand cmd = CreateCommand("spb_Attachments_DeleteByAssociateID", cn);
                cmd.Parameters.Add("@AssociateID", SqlDbType.Int).Value = associateID;

                cn.Open();
                cmd.ExecuteNonQuery();
                cn.Close();
            }
        }

        public override List<int> DeleteAttachmentsByOwnerID(int ownerID)
        {
            using (SqlConnection cn = GetWritableConnection())
            {
                // A delete run through ReadIDs because the procedure returns rows. Their
                // AssociateID column is read, so the list holds associate IDs rather than
                // attachment IDs, with duplicates kept as returned.
                SqlCommand cmd = CreateCommand("spb_Attachments_DeleteByOwnerID", cn);
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = ownerID;
                // ReadIDs opens and closes the connection; the using block disposes it after the
                // list is returned.
                return ReadIDs(cn, cmd, "AssociateID");
            }
        }

        public override List<int> GetAttachmentsByAssociateID(int associateID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_Attachments_GetByAssociateID", cn);
                cmd.Parameters.Add("@AssociateID", SqlDbType.Int).Value = associateID;
                // An associate with no attachments gives an empty list, not null.
                return ReadIDs(cn, cmd, "AttachmentID");
            }
        }

        public override List<int> GetTemporaryAttachmentIDsOfOwner(int userID, int? ownerID)
        {
            using (SqlConnection cn = GetReadOnlyConnection())
            {
                SqlCommand cmd = CreateCommand("spb_Attachments_GetTemporaryIDs", cn);
                cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userID;
                // A null ownerID is sent as SQL NULL rather than a number.
                cmd.Parameters.Add("@OwnerID", SqlDbType.Int).Value = ownerID.HasValue ? (object)ownerID.Value : DBNull.Value;
                return ReadIDs(cn, cmd, "AttachmentID");
            }
        }

        /// <summary>
        /// Runs the command and reads the column of every row of its first result set.
        /// </summary>
        private static List<int> ReadIDs(SqlConnection cn, SqlCommand cmd, string columnName)
        {
            // The connection must not be open yet, since SqlConnection.Open throws on one that is
            // already open.
            List<int> ids = new List<int>();
            cn.Open();
            using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
            {
                while (dr.Read())
                    ids.Add(Convert.ToInt32(dr[columnName]));
                dr.Close();
            }
            // CloseConnection has already closed the connection with the reader; closing it again
            // does nothing.
            cn.Close();
            return ids;
        }
    }
}
