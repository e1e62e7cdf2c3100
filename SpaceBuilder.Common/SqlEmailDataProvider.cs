/*
 * SQL Server implementation of the email queue. It calls stored procedures whose names carry the
 * configured schema owner as a prefix, such as "dbo.spb_Emails_Enqueue". Each call opens its own
 * connection from the writable connection string, runs the procedure and closes the connection.
 * Queued rows are turned back into messages by the base class's PopulateEmailFromIDataReader.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Net.Mail;

namespace SpaceBuilder.Common
{
    public class SqlEmailDataProvider : EmailDataProvider
    {
        /// <summary>
        /// Schema prefix put in front of every procedure name; the constructor replaces the "dbo"
        /// default.
        /// </summary>
        private string databaseOwner = "dbo";
        private string writableConnectionString = null;
        private string readOnlyConnectionString = null;

        public SqlEmailDataProvider(string databaseOwner, string writableConnectionString, string readOnlyConnectionString)
        {
            this.databaseOwner = databaseOwner;
            this.writableConnectionString = writableConnectionString;
            this.readOnlyConnectionString = readOnlyConnectionString;
        }

        /// <summary>
        /// get writable db object for insert update delete objects
        /// </summary>
        private SqlConnection GetWritableConnection()
        {
            // A malformed connection string makes SqlConnection throw, and that error is reported
            // as an SPBException of the data provider type. The connection is not opened here.
            try
            {
                return new SqlConnection(writableConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid.");
            }
        }

        /// <summary>
        /// get read only connection for database access
        /// </summary>
        private SqlConnection GetReadOnlyConnection()
        {
            try
            {
                return new SqlConnection(readOnlyConnectionString);
            }
            catch
            {
                throw new SPBException(ExceptionTypes.Instance().DataProvider(), "SQL Connection String is invalid.");
            }
        }

        /// <summary>
        /// The recipient collections are stored as their string forms, which join addresses with
        /// commas so PopulateEmailFromIDataReader can split them again; empty CC and BCC become
        /// database nulls.
        /// </summary>
        public override void EnqueueEmail(MailMessage email)
        {
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Emails_Enqueue", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@EmailTo", SqlDbType.NVarChar, 2000).Value = email.To.ToString();
                if (email.CC != null && email.CC.Count > 0) cmd.Parameters.Add("@EmailCc", SqlDbType.NText).Value = email.CC.ToString(); else cmd.Parameters.Add("@EmailCc", SqlDbType.NText).Value = DBNull.Value;
                if (email.Bcc != null && email.Bcc.Count > 0) cmd.Parameters.Add("@EmailBcc", SqlDbType.NText).Value = email.Bcc.ToString(); else cmd.Parameters.Add("@EmailBcc", SqlDbType.NText).Value = DBNull.Value;
                cmd.Parameters.Add("@EmailFrom", SqlDbType.NVarChar, 256).Value = email.From.ToString();
                cmd.Parameters.Add("@EmailSubject", SqlDbType.NVarChar, 1024).Value = email.Subject;
                cmd.Parameters.Add("@EmailBody", SqlDbType.NText).Value = email.Body;
                cmd.Parameters.Add("@EmailPriority", SqlDbType.Int).Value = (int)email.Priority;
                cmd.Parameters.Add("@IsBodyHtml", SqlDbType.Bit).Value = email.IsBodyHtml;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();

                // The message is disposed after the write, so the caller must not use it
                // afterwards; it is not disposed if the command throws.
                email.Dispose();
            }
        }

        public override void DeleteEmailFromQueue(Guid emailID)
        {
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_EmailQueue_Delete", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@EmailID", SqlDbType.UniqueIdentifier).Value = emailID;

                conn.Open();
                cmd.ExecuteNonQuery();
                conn.Close();
            }
        }

        public override void EmailFailure(List<Guid> failureEmailIDs, int failureInterval, int maxNumberOfTries)
        {
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_EmailQueue_Failure", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@EmailID", SqlDbType.UniqueIdentifier);
                cmd.Parameters.Add("@FailureInterval", SqlDbType.Int).Value = failureInterval;
                cmd.Parameters.Add("@MaxNumberOfTries", SqlDbType.Int).Value = maxNumberOfTries;

                conn.Open();

                for (int i = 0; i < failureEmailIDs.Count; i++)
                {

                    cmd.Parameters[0].Value = failureEmailIDs[i];
                    cmd.ExecuteNonQuery();
                }

                conn.Close();
            }
        }

        /// <summary>
        /// Reads rows from the dequeue procedure into a dictionary keyed by EmailID. A row with a
        /// bad To address is stored as null, and a repeated ID keeps the last row.
        /// </summary>
        public override Dictionary<Guid, MailMessage> DequeueEmails()
        {
            using (SqlConnection conn = GetWritableConnection())
            {
                SqlCommand cmd = new SqlCommand(databaseOwner + ".spb_Emails_Dequeue", conn);
                cmd.CommandType = CommandType.StoredProcedure;

                Dictionary<Guid, MailMessage> emails = new Dictionary<Guid, MailMessage>();

                conn.Open();

                // CloseConnection makes closing the reader close the connection as well, so the
                // later conn.Close meets a connection that is already closed.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                {
                    while (dr.Read())
                    {
                        emails[(Guid)dr["EmailID"]] = PopulateEmailFromIDataReader(dr);
                    }
                    dr.Close();
                }

                conn.Close();

                return emails;
            }

        }
    }
}
