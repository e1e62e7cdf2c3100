using System;
using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base contract for the attachment records of one application. Each AttachmentManager
    /// subclass hands out its application's provider through its DataProvider property, as
    /// Instance(its application's key) gives it.
    /// </summary>
    public abstract class AttachmentDataProvider
    {
        public static readonly string AttachmentDataProviderName = "AttachmentDataProvider";
        private static Dictionary<string, AttachmentDataProvider> instances = new Dictionary<string, AttachmentDataProvider>();
        private static readonly object lockObject = new object();

        /// <summary>
        /// The provider of one application's attachments (e.g. "Blog"), one per key: the type of
        /// the "AttachmentDataProvider" entry of SPBConfig's providers, built with
        /// (databaseOwner, writableConnectionString, readOnlyConnectionString, applicationKey).
        /// </summary>
        public static AttachmentDataProvider Instance(string applicationKey)
        {
            lock (lockObject)
            {
                AttachmentDataProvider provider;
                if (!instances.TryGetValue(applicationKey, out provider))
                {
                    Provider p = SPBConfig.Instance().Providers[AttachmentDataProviderName];
                    provider = Activator.CreateInstance(Type.GetType(p.Type, true),
                        p.DatabaseOwner, p.ConnectionString, p.ReadOnlyConnectionString, applicationKey) as AttachmentDataProvider;
                    instances[applicationKey] = provider;
                }
                return provider;
            }
        }

        /// <summary>
        /// Sets the attachment's AttachmentID.
        /// </summary>
        public abstract void CreateAttachment(Attachment attachment);
        public abstract void DeleteAttachment(int attachmentID);
        public abstract Attachment GetAttachment(int attachmentID);

        /// <summary>
        /// Moves a (temporary) attachment to the item it now belongs to.
        /// </summary>
        public abstract void UpdateAssociateIDOfAttachment(int attachmentID, int associateID);

        public abstract void DeleteAttachmentsByAssociateID(int associateID);

        /// <summary>
        /// The IDs of the items the owner's attachments belong to; the manager deletes them item by item.
        /// </summary>
        public abstract List<int> DeleteAttachmentsByOwnerID(int ownerID);

        /// <summary>
        /// The IDs of the item's attachments.
        /// </summary>
        public abstract List<int> GetAttachmentsByAssociateID(int associateID);

        /// <summary>
        /// The IDs of the temporary attachments (not yet tied to an item) the user uploaded, for
        /// one owner or (null) for any.
        /// </summary>
        public abstract List<int> GetTemporaryAttachmentIDsOfOwner(int userID, int? ownerID);

        protected static Attachment PopulateAttachmentFromIDataReader(System.Data.IDataReader dr)
        {
            Attachment attachment = new Attachment(Convert.ToString(dr["StorageProviderName"]), Convert.ToString(dr["FileName"]));
            attachment.AttachmentID = Convert.ToInt32(dr["AttachmentID"]);
            attachment.UserID = Convert.ToInt32(dr["UserID"]);
            attachment.AssociateID = Convert.ToInt32(dr["AssociateID"]);
            attachment.OwnerID = Convert.ToInt32(dr["OwnerID"]);
            attachment.ContentType = Convert.ToString(dr["ContentType"]);
            attachment.ContentSize = Convert.ToInt32(dr["ContentSize"]);
            attachment.Width = Convert.ToInt32(dr["Width"]);
            attachment.Height = Convert.ToInt32(dr["Height"]);
            attachment.IsRemote = Convert.ToBoolean(dr["IsRemote"]);
            attachment.DateCreated = Convert.ToDateTime(dr["DateCreated"]);
            return attachment;
        }
    }
}
