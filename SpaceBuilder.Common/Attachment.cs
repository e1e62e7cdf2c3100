using System;
using System.IO;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// An uploaded file of an application's item (a post, a photo, ...). The file itself lies in
    /// the file storage named by StorageProviderName, in the folder GetRelativePath gives; an
    /// attachment not yet tied to an item (AssociateID 0) is a temporary one.
    /// </summary>
    [Serializable]
    public class Attachment : AttachmentBase
    {
        public Attachment()
        { }

        public Attachment(string storageProviderName, string fileName)
        {
            this.StorageProviderName = storageProviderName;
            this.FileName = fileName;
        }

        public int AttachmentID { get; set; }

        /// <summary>
        /// The member who uploaded the file; its size counts against his quota.
        /// </summary>
        public int UserID { get; set; }

        /// <summary>
        /// The item the attachment belongs to; 0 while it is temporary.
        /// </summary>
        public int AssociateID { get; set; }

        /// <summary>
        /// The owner (e.g. the blog or the club) of the item the attachment belongs to.
        /// </summary>
        public int OwnerID { get; set; }

        /// <summary>
        /// The stored file's name.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Size in bytes.
        /// </summary>
        public int ContentSize { get; set; }

        /// <summary>
        /// True when the file lies elsewhere and is only referred to.
        /// </summary>
        public bool IsRemote { get; set; }

        /// <summary>
        /// The name of the FileStorageProvider that keeps the file.
        /// </summary>
        public string StorageProviderName { get; set; }
        public DateTime DateCreated { get; set; } = DateTime.Now;

        /// <summary>
        /// The folder of the file in its storage: the item's folder (see
        /// AttachmentManager.GetStorageRelativePath), or for a temporary attachment the uploader's
        /// folder under the folder of item 0.
        /// </summary>
        public string GetRelativePath()
        {
            FileStorageProvider fileStorageProvider = FileStorageProvider.Instance(StorageProviderName);
            if (AssociateID > 0)
                return AttachmentManager.GetStorageRelativePath(fileStorageProvider, AssociateID);

            return fileStorageProvider.MakeDirectory(AttachmentManager.GetStorageRelativePath(fileStorageProvider, 0), UserID.ToString());
        }

        /// <summary>
        /// The name under which an image's copy without watermark is kept: "photo.jpg" gives
        /// "photo-original.jpg".
        /// </summary>
        public string GetOriginalFileName()
        {
            return Path.GetFileNameWithoutExtension(FileName) + "-original" + Path.GetExtension(FileName);
        }

        [NonSerialized]
        private IFile file;

        /// <summary>
        /// The stored file, read from the storage on first use and kept with the attachment; null
        /// when the storage holds no such file.
        /// </summary>
        public IFile File
        {
            get
            {
                if (file == null)
                    UpdateFileCache();
                return file;
            }
        }

        /// <summary>
        /// Reads the stored file again from the storage, after it was written.
        /// </summary>
        public void UpdateFileCache()
        {
            file = FileStorageProvider.Instance(StorageProviderName).GetFile(GetRelativePath(), FileName);
        }
    }
}
