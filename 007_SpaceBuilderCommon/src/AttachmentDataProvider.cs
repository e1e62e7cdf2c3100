using System.Collections.Generic;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Base contract for the attachment records of one application. Each AttachmentManager
    /// subclass hands out its application's provider through its DataProvider property.
    /// </summary>
    public abstract class AttachmentDataProvider
    {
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
        /// Deletes the owner's attachment records and returns the IDs of the items they belonged to.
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
    }
}
