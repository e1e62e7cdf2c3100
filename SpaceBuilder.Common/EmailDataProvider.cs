/*
 * Holds the single configured email queue provider and turns a queue row into a MailMessage. The
 * static constructor creates the instance once, from the provider entry named "EmailDataProvider"
 * in SPBConfig. Subclasses implement enqueue, dequeue, delete and failure handling, and can use
 * PopulateEmailFromIDataReader to read rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;

namespace SpaceBuilder.Common
{
    public abstract class EmailDataProvider
    {
        public static readonly string EmailDataProviderName;
        private static EmailDataProvider _defaultInstance = null;

        /// <summary>
        /// Runs once before first use; since the provider is built here, any failure while building
        /// it happens on the first access to this type.
        /// </summary>
        static EmailDataProvider()
        {
            EmailDataProviderName = "EmailDataProvider";
            _defaultInstance = null;

            CreateDefaultEmailProvider();
        }

        /// <summary>
        /// Returns null when the configured type is not an EmailDataProvider, since the cast uses
        /// as.
        /// </summary>
        public static EmailDataProvider Instance()
        {
            return _defaultInstance;
        }

        private static void CreateDefaultEmailProvider()
        {
            SPBConfig config = SPBConfig.Instance();
            Provider emailProv = config.Providers[EmailDataProviderName];
            _defaultInstance = DataProviders.CreateInstance(emailProv) as EmailDataProvider;
        }

        #region abstract methods
        public abstract void EnqueueEmail(MailMessage email);
        public abstract void DeleteEmailFromQueue(Guid emailID);
        public abstract void EmailFailure(List<Guid> failureEmailIDs, int failureInterval, int maxNumberOfTries);
        public abstract System.Collections.Generic.Dictionary<Guid, MailMessage> DequeueEmails();
        #endregion

        #region static method

        /// <summary>
        /// 取得定製類別OBJECT
        /// </summary>
        public static MailMessage PopulateEmailFromIDataReader(IDataReader dr)
        {
            // The From column must hold a valid address; MailAddress throws otherwise, and that
            // exception is not caught here.
            MailMessage email = new MailMessage();
            email.From = new MailAddress(Convert.ToString(dr["emailFrom"]));
            char[] delimiterChars = { ',' };

            //For To
            string emailTo = Convert.ToString(dr["emailTo"]);
            string[] emailToList = emailTo.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < emailToList.Length; i++)
            {
                // One bad To address makes the whole row yield null, rather than a message with
                // fewer recipients.
                try
                {
                    MailAddress address = new MailAddress(emailToList[i]);
                    email.To.Add(address);
                }
                catch
                {
                    //Wrong email address -> return null
                    return null;
                }
            }
            email.Subject = Convert.ToString(dr["emailSubject"]);
            email.Body = Convert.ToString(dr["emailBody"]);
            email.IsBodyHtml = Convert.ToBoolean(dr["IsBodyHtml"]);
            // The stored integer is cast straight to MailPriority.
            email.Priority = (MailPriority)Convert.ToInt32(dr["emailPriority"]);

            //For CC
            if (dr["emailCc"] != DBNull.Value)
            {
                string emailCc = Convert.ToString(dr["emailCc"]);
                string[] emailCcList = emailCc.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < emailCcList.Length; i++)
                {
                    try
                    {
                        email.CC.Add(emailCcList[i]);

                    }
                    catch
                    {
                    }
                }
            }

            //For Bcc
            if (dr["emailBcc"] != DBNull.Value)
            {
                string emailBcc = Convert.ToString(dr["emailBcc"]);
                string[] emailBccList = emailBcc.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                for (int i = 0; i < emailBccList.Length; i++)
                {
                    try
                    {
                        email.Bcc.Add(emailBccList[i]);

                    }
                    catch
                    {
                    }
                }
            }

            return email;
        }
        #endregion
    }
}
