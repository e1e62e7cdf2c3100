/*
 * Stores, deletes and looks up file attachments for content items by combining a storage provider,
 * a database provider and settings supplied by a subclass, a cache, and per-user storage quota.
 * Creation charges the user's quota in kilobytes, probes and optionally resizes and watermarks
 * images, writes the file or files, and when database storage applies inserts the record and
 * refreshes the cached attachment and the ID list of its associate ID. Deletion runs the reverse
 * steps: it removes files, refunds quota, deletes records and marks cached attachments as deleted.
 * Temporary attachments get a record and a file but no quota charge. ToggleTemporaryAttachments
 * later moves them under a real associate ID by writing them again through CreateAttachment.
 * Lookups try the cache first and fall back to the DataProvider.
 */
using System;
using System.IO;
using System.Collections.Generic;
using SpaceBuilder.Caching;
using SpaceBuilder.Utils;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// Subclasses supply the data provider, storage provider name, settings, cache key prefix and
    /// the database-storage switch; the prefix keeps each manager's cache keys apart from the
    /// others'.
    /// </summary>
    public abstract class AttachmentManager
    {
        /// <summary>
        /// Shared generator seeded from the clock; RenameAttachment draws the numeric suffix of
        /// generated file names from it.
        /// </summary>
        private static System.Random random = new System.Random((int)System.DateTime.Now.Ticks);

        /// <summary>
        /// 附件数据库SQL实现接口
        /// </summary>
        public abstract AttachmentDataProvider DataProvider { get; }
        
        /// <summary>
        /// 存储提供（业务处理接口）名称
        /// </summary>
        public abstract string StorageProviderName { get; }
        
        /// <summary>
        /// 附件设置，如最大宽度、最大高不等
        /// </summary>
        public abstract AttachmentSettings Settings { get; }
        
        /// <summary>
        /// 缓存KeyPrefix
        /// </summary>
        public abstract string CacheKeyPrefix { get; }
        
        /// <summary>
        /// 是否需要处理数据库存储
        /// </summary>
        public abstract bool RequireDataBaseStorage { get; }

        #region 附件的上传、删除

        /// <summary>
        /// 使用当前设置的方式存储附件
        /// </summary>
		public virtual void CreateAttachment(Attachment attachment, Stream contentStream)
        {
            // Takes the storage mode from RequireDataBaseStorage.
            CreateAttachment(attachment, contentStream, RequireDataBaseStorage);
        }

		/// <summary>
		/// 使用当前设置的或指定的方式存储附件
        /// </summary>
		public virtual void CreateAttachment(Attachment attachment, Stream contentStream, bool isStorageIntoDB)
        {
            // A null attachment or an unknown user makes the method return without storing
            // anything or charging quota.
            if (attachment == null) return;
            User user = Users.GetUser(attachment.UserID, true);
            if (user == null) return;
            if (!user.IsContentAdministrator)
            {
                // Quota is counted in kilobytes by integer division, so a 1500-byte file counts as
                // 1 KB and a file under 1024 bytes counts as 0 and always fits; content
                // administrators skip the check but are still charged below.
                if (attachment.ContentSize / 1024
                    > user.DatabaseQuota - user.DatabaseQuotaUsed) return;
            }
            // The charge is saved before any file is written.
            user.DatabaseQuotaUsed += attachment.ContentSize / 1024;
            Users.UpdateDatabaseQuotaUsed(user);

            // Remote attachments are not probed; for local images this fills Width, Height and
            // ContentType from the stream, and the resize and watermark checks below rely on those
            // values.
            if (!attachment.IsRemote) CheckAndProcessImage(attachment, contentStream);

            attachment.StorageProviderName = this.StorageProviderName;

            SiteSettings siteSettings = SiteSettingsManager.GetSiteSettings();

            Stream watermarkResult = null;

            if (attachment.IsImage)
            {
                if (this.Settings.HasMaxImageWidth || this.Settings.HasMaxImageHeight)
                {
                    // A missing limit falls back to the image's own size, so only the configured
                    // axis can trigger a resize; for example, MaxImageWidth 800 with no height
                    // limit on a 1200x900 image gives limits 800 and 900, and only the width
                    // exceeds its limit.
                    int maxWidth = this.Settings.HasMaxImageWidth ? this.Settings.MaxImageWidth : attachment.Width;
                    int maxHeight = this.Settings.HasMaxImageHeight ? this.Settings.MaxImageHeight : attachment.Height;

                    Stream resizeStream = null;
                    if (attachment.Width > maxWidth || attachment.Height > maxHeight)
                    {
                        string resizeImageMimeType = string.Empty;
                        ImageSettings imageSettings = new ImageSettings(maxWidth, maxHeight, true);
                        // The code reads the dimensions back from imageSettings after the call and
                        // stores them on the attachment as the resized size.
                        resizeStream = ImageUtils.HandleImage(contentStream, imageSettings, out resizeImageMimeType);

                        attachment.Width = imageSettings.Width;
                        attachment.Height = imageSettings.Height;
                    }
                    // When a resized stream exists it replaces the original, and the original is
                    // closed; a null result keeps the original stream.
                    if (resizeStream != null)
                    {
                        contentStream.Close();
                        contentStream = resizeStream;
                    }
                }

                // A watermark is applied only when the site type is not 无 and this manager enables
                // it, and the image, after any resize, must be strictly larger than both minimum
                // dimensions.
                if (siteSettings.WatermarkType != WatermarkTypes.无 && this.Settings.EnableWatermark)
                {
                    if (attachment.Width > siteSettings.WatermarkMinWidth && attachment.Height > siteSettings.WatermarkMinHeight)
                    {
                        if (siteSettings.WatermarkType == WatermarkTypes.文字)
                        {
                            // The watermarked copy comes back through watermarkResult, which stays
                            // null when none is produced, and the code then takes the single-file
                            // branch below.
                            Utils.Watermark.AddWatermarkText(contentStream,
                                siteSettings.WatermarkText, siteSettings.WatermarkPosition, 
                                siteSettings.WatermarkAlpha, siteSettings.JpegQuality, ref watermarkResult);
                        }
                        else if (siteSettings.WatermarkType == WatermarkTypes.图片)
                        {
                            Utils.Watermark.AddWatermarkImage(contentStream,
                                siteSettings.WatermarkImagePhysicalPath, siteSettings.WatermarkPosition, 
                                siteSettings.WatermarkAlpha, siteSettings.JpegQuality, ref watermarkResult);
                        }
                    }
                }
            }

            // Without a watermark one file is written under FileName. With one, the marked copy
            // takes FileName and the unmarked, possibly resized stream is kept under
            // GetOriginalFileName.
            if (watermarkResult == null)
            {
                //添加或覆盖附件文件
                if (contentStream != null)
                    FileStorageProvider.Instance(this.StorageProviderName).AddOrUpdateFile(attachment.GetRelativePath(), attachment.FileName, contentStream);
            }
            else
            {
                FileStorageProvider.Instance(this.StorageProviderName).AddOrUpdateFile(attachment.GetRelativePath(), attachment.FileName, watermarkResult);
                FileStorageProvider.Instance(this.StorageProviderName).AddOrUpdateFile(attachment.GetRelativePath(), attachment.GetOriginalFileName(), contentStream);

                if (watermarkResult != null)
                {
                    watermarkResult.Close();
                    watermarkResult.Dispose();
                }
            }

            // The stream is closed once written (one replaced by a resized copy is closed above), so
            // callers must not reuse a stream they passed in.
            if (contentStream != null)
            {
                contentStream.Close();
                contentStream.Dispose();
            }

            // The record and cache entries are written only in database mode;
            // ToggleTemporaryAttachments passes false because its record already exists.
            if (isStorageIntoDB)
            {
                DataProvider.CreateAttachment(attachment);
                attachment.UpdateFileCache();

                string attachmentCacheKey = GetCacheKey_Attachment(attachment.AttachmentID);
                // A single attachment is cached UntilChanged, while ID lists use
                // UntilOriginalDataChange.
                CacheRepository.Add(attachmentCacheKey, attachment, CachingExpirationTypes.UntilChanged);

                // Reads the ID list in real time before appending the new ID, so a stale list is
                // not written back; a list read from the database holds the new ID already.
                List<int> attachmentIDs = GetAttachmentIDs(attachment.AssociateID, true);
                if (!attachmentIDs.Contains(attachment.AttachmentID)) attachmentIDs.Add(attachment.AttachmentID);
                CacheRepository.AddOrReplace(GetCacheKey_AttachmentsOfAssociateID(attachment.AssociateID), attachmentIDs, CachingExpirationTypes.UntilOriginalDataChange);
            }
        }

        /// <summary>
        /// 随即生成一个新文件名，新的文件名不保证唯一
        /// </summary>
		internal static string RenameAttachment(string attachmentFileFullName)
        {
            // The extension is the text after the last dot, and a name with no dot keeps the whole
            // name as its extension; for example "photo.jpg" becomes TickCount digits, then a
            // number from 1000 to 9998, then ".jpg".
            if (string.IsNullOrEmpty(attachmentFileFullName)) return string.Empty;
            string extensionName = attachmentFileFullName.Substring(
                    attachmentFileFullName.LastIndexOf('.') + 1);
            return string.Format("{0}{1}.{2}",
                System.Environment.TickCount.ToString(), random.Next(1000, 9999).ToString(), extensionName);
        }

        /// <summary>
        /// 删除附件
        /// </summary>
        public virtual void DeleteAttachment(int attachmentID)
        {
            // An ID that is missing or already marked deleted makes this call a no-op.
            Attachment attachment = GetAttachment(attachmentID, true);
            if (attachment != null) DeleteAttachment(attachment);
        }

        /// <summary>
        /// 删除附件
        /// </summary>
        public virtual void DeleteAttachment(Attachment attachment)
        {
            // Images, which may have a second, original file from watermarking, go through
            // Deletes; other files go through Delete.
            if (attachment.IsImage)
            {
                FileStorageProvider.Instance(StorageProviderName).Deletes(attachment.GetRelativePath(), attachment.FileName);
            }
            else
            {
                FileStorageProvider.Instance(StorageProviderName).Delete(attachment.GetRelativePath(), attachment.FileName);
            }

            User user = Users.GetUser(attachment.UserID, true);
            // The refund uses the same kilobyte rounding as the charge and is skipped when it
            // would push the used quota below zero.
            if (user.DatabaseQuotaUsed >= attachment.ContentSize / 1024)
                user.DatabaseQuotaUsed -= attachment.ContentSize / 1024;
            Users.UpdateDatabaseQuotaUsed(user);

            // The cached object is marked deleted, so GetAttachment returns null for it even
            // though an entry stays cached.
            if (this.RequireDataBaseStorage)
            {
                DataProvider.DeleteAttachment(attachment.AttachmentID);
                attachment.IsDeletedInDataBase = true;

                string attachmentCacheKey = GetCacheKey_Attachment(attachment.AttachmentID);
                CacheRepository.MarkDeletion(attachmentCacheKey, attachment, CachingExpirationTypes.UntilChanged);
            }
        }

        /// <summary>
        /// 删除附件（根据关联ID）
        /// </summary>
		public virtual void DeleteAttachmentsByAssociateID(int associateID)
        {
            // Removing the associate ID's directory deletes all of its files in one step, so no
            // per-file delete is needed.
            FileStorageProvider.Instance(this.StorageProviderName)
                .DeleteDirectory(this.GetStorageRelativePath(associateID));

            // Records are read before the DataProvider delete below, because quota refunds need
            // their sizes.
            IList<Attachment> attachments = this.GetAttachmentsByAssociateID(associateID, false);

            foreach (Attachment attachment in attachments)
            {
                // Each attachment refunds its own uploader, so one associate ID can adjust several
                // users.
                User user = Users.GetUser(attachment.UserID, false);
                if (user.DatabaseQuotaUsed >= attachment.ContentSize / 1024)
                    user.DatabaseQuotaUsed -= attachment.ContentSize / 1024;
                Users.UpdateDatabaseQuotaUsed(user);
            }

            if (this.RequireDataBaseStorage)
            {
                DataProvider.DeleteAttachmentsByAssociateID(associateID);

                string cacheKey = GetCacheKey_AttachmentsOfAssociateID(associateID);
                // Only attachments listed in a cached ID list are marked deleted in the cache;
                // with no cached list, the per-attachment entries are left unmarked.
                List<int> attachmentIDs = CacheRepository.Get(cacheKey, true) as List<int>;
                if (attachmentIDs != null)
                {
                    foreach (int attachmentID in attachmentIDs)
                    {
                        Attachment attachment = GetAttachment(attachmentID, true);
                        if (attachment != null)
                        {
                            attachment.IsDeletedInDataBase = true;
                            CacheRepository.MarkDeletion(GetCacheKey_Attachment(attachment.AttachmentID), attachment, CachingExpirationTypes.UntilOriginalDataChange);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除附件（根据拥有者ID）
        /// </summary>
		public virtual void DeleteAttachmentsByOwnerID(int ownerID)
        {
            // Without database storage the base class has no way to find an owner's associate IDs,
            // so this branch throws and subclasses must override the method.
            if (this.RequireDataBaseStorage)
            {
                // The DataProvider returns the owner's associate IDs; each is deleted with its
                // directory, quota refunds and cached entries.
                List<int> associateIDs = DataProvider.DeleteAttachmentsByOwnerID(ownerID);

                foreach (int associateID in associateIDs)
                    this.DeleteAttachmentsByAssociateID(associateID);
            }
            else
            {
                throw new SPBException(ExceptionTypes.Instance().UnknownError(), "因不需要处理数据库存储，必须重写DeleteAttachmentsByOwnerID");
            }
        }

        #endregion

        #region 处理编辑页临时附件

        /// <summary>
        /// 只使用DataProvider接口创建临时附件
        /// </summary>
		public void CreateTemporaryAttachment(Attachment attachment, Stream contentStream)
        {
            // A null stream creates nothing. Quota, resizing and watermarking are not applied
            // here; they happen when the attachment is toggled.
            if (contentStream == null) return;

            if (!attachment.IsRemote) CheckAndProcessImage(attachment, contentStream);

            attachment.StorageProviderName = this.StorageProviderName;

            // The record is created before the file is written and cached. The associate ID's ID
            // list is left alone, so temporary attachments stay out of item lists until they are
            // toggled.
            DataProvider.CreateAttachment(attachment);

            if (contentStream != null)
            {
                FileStorageProvider.Instance(StorageProviderName).AddOrUpdateFile(
                    attachment.GetRelativePath(), attachment.FileName, contentStream);
                contentStream.Close();
                contentStream.Dispose();
            }

            string attachmentCacheKey = GetCacheKey_Attachment(attachment.AttachmentID);
            CacheRepository.Add(attachmentCacheKey, attachment, CachingExpirationTypes.UntilChanged);
        }

		/// <summary>
		/// 编辑或保存后，将临时附件生成真正的附件
        /// </summary>
		public void ToggleTemporaryAttachments(int associateID, int userID, int? ownerID)
        {
            // The ownerID value, null included, is passed straight to the DataProvider.
            IList<int> attachmentIDs = GetTemporaryAttachmentIDsOfUser(userID, ownerID);
            List<int> toggledIDs = new List<int>();

            foreach (int id in attachmentIDs)
            {
                // Each record is read from the DataProvider, bypassing the cache.
                Attachment attachment = DataProvider.GetAttachment(id);
                if (attachment == null) continue;

                attachment.AssociateID = associateID;

                // The temporary file is looked up in a directory named after the user ID, under
                // the storage path for associate ID 0.
                string path = FileStorageProvider.Instance(StorageProviderName).MakeDirectory(
                    this.GetStorageRelativePath(0), userID.ToString());

                IFile tempFile = FileStorageProvider.Instance(this.StorageProviderName).GetFile(
                    path, attachment.FileName);

                // When no temporary file is found, the rewrite is skipped but the record is still
                // moved to the new associate ID below.
                if (tempFile != null)
                {
                    Stream stream = tempFile.OpenReadStream();
                    // Passing false writes the file again with AssociateID already set. This
                    // applies quota, resizing and watermarking. The existing record is updated
                    // below rather than created again.
                    CreateAttachment(attachment, stream, false);
                    // CreateAttachment stores nothing for an unknown user or an exceeded quota; the
                    // attachment then stays a temporary one, with its file.
                    if (FileStorageProvider.Instance(this.StorageProviderName).GetFile(attachment.GetRelativePath(), attachment.FileName) == null)
                    {
                        stream.Close();
                        continue;
                    }
                }

                // Reached after a successful rewrite or when no temporary file existed; the record
                // gets its new associate ID, the temporary copy is deleted and the updated object
                // replaces the cached one.
                DataProvider.UpdateAssociateIDOfAttachment(attachment.AttachmentID, associateID);
                FileStorageProvider.Instance(StorageProviderName).Delete(path, attachment.FileName);

                string attachmentCacheKey = GetCacheKey_Attachment(id);
                CacheRepository.AddOrReplace(attachmentCacheKey, attachment, CachingExpirationTypes.UntilChanged);
                toggledIDs.Add(id);
            }

            string attachmentsCacheKey = GetCacheKey_AttachmentsOfAssociateID(associateID);
            // A real-time read, so the append below works on the current cached list.
            List<int> list = CacheRepository.Get(attachmentsCacheKey, true) as List<int>;

            // The toggled IDs are appended to a list already cached. If no list is cached, the
            // item's list is read from the database, which holds them already.
            if (list == null) list = DataProvider.GetAttachmentsByAssociateID(associateID);
            else list.AddRange(toggledIDs);

            CacheRepository.AddOrReplace(attachmentsCacheKey, list, CachingExpirationTypes.UntilOriginalDataChange);
        }

        /// <summary>
        /// 获取指定用户对象产生的所有临时附件
        /// </summary>
		public IList<Attachment> GetTemporaryAttachmentsOfUser(int userID)
        {
            // Passes null as ownerID.
            return GetTemporaryAttachmentsOfUser(userID, null);
        }

        /// <summary>
        /// 获取保存指定用户对象产生的所有临时附件
        /// </summary>
		public IList<Attachment> GetTemporaryAttachmentsOfUser(int userID, int? ownerID)
        {
            List<Attachment> list = new List<Attachment>();

            foreach (int id in GetTemporaryAttachmentIDsOfUser(userID, ownerID))
            {
                // Missing attachments and ones marked deleted come back null and are dropped.
                Attachment attachment = GetAttachment(id, true);

                if (attachment != null)
                {
                    list.Add(attachment);
                }
            }

            return list;
        }

        /// <summary>
        /// 获取保存指定用户对象产生的所有临时附件编号
        /// </summary>
		protected IList<int> GetTemporaryAttachmentIDsOfUser(int userID, int? ownerID)
        {
            return DataProvider.GetTemporaryAttachmentIDsOfOwner(userID, ownerID);
        }

        #endregion

        #region 查询

        /// <summary>
        /// 获取指定附件
        /// </summary>
		public virtual Attachment GetAttachment(int attachmentID, bool isRealTime)
        {
            string key = GetCacheKey_Attachment(attachmentID);
            // On a cache miss the record is loaded from the DataProvider and cached. An object
            // flagged IsDeletedInDataBase is returned as null, which hides entries marked by the
            // delete methods.
            Attachment attachment = CacheRepository.Get(key, isRealTime) as Attachment;
            if (attachment == null)
            {
                attachment = DataProvider.GetAttachment(attachmentID);
                CacheRepository.Add(key, attachment, CachingExpirationTypes.UntilChanged);
            }
            return attachment == null ? null : (attachment.IsDeletedInDataBase ? null : attachment);
        }

        /// <summary>
        /// 获取指定内容或对象的附件
        /// </summary>
		public virtual List<Attachment> GetAttachmentsByAssociateID(int associateID, bool isRealTime)
        {
            // The result follows the order of the ID list; IDs whose attachment is missing or
            // deleted are skipped, so the result can be shorter than the list.
            List<int> attachmentIDs = GetAttachmentIDs(associateID, isRealTime);
            List<Attachment> attachments = new List<Attachment>();

            foreach (int id in attachmentIDs)
            {
                Attachment attachment = GetAttachment(id, isRealTime);
                if (attachment != null)
                {
                    attachments.Add(attachment);
                }
            }

            return attachments;
        }

        private List<int> GetAttachmentIDs(int associateID, bool isRealTime)
        {
            string cacheKey = GetCacheKey_AttachmentsOfAssociateID(associateID);
            // On a miss the list comes from the DataProvider and is cached with
            // UntilOriginalDataChange; CreateAttachment adds to the list returned here.
            List<int> attachmentIDs = CacheRepository.Get(cacheKey, isRealTime) as List<int>;
            if (attachmentIDs == null)
            {
                attachmentIDs = DataProvider.GetAttachmentsByAssociateID(associateID);
                CacheRepository.Add(cacheKey, attachmentIDs, CachingExpirationTypes.UntilOriginalDataChange);
            }
            return attachmentIDs;
        }

        #endregion

        #region 工具方法

        /// <summary>
        /// 获取指定内容或对象所属附件的保存路径
        /// </summary>
		protected string GetStorageRelativePath(int associateID)
        {
            return GetStorageRelativePath(FileStorageProvider.Instance(StorageProviderName), associateID);
        }

        /// <summary>
        /// 获取指定内容或对象所属附件的保存路径
        /// </summary>
		public static string GetStorageRelativePath(FileStorageProvider fileStorageProvider, int associateID)
        {
            // The ID is padded to 12 digits and split into four 3-digit directory levels, so each
            // level has at most 1000 names; for example 12345 becomes "000000012345" and then
            // 000/000/012/345.
            string paddedID = associateID.ToString().PadLeft(12, '0');
            return fileStorageProvider.MakeDirectory(
                paddedID.Substring(0, 3), paddedID.Substring(3, 3),
                    paddedID.Substring(6, 3), paddedID.Substring(9, 3));
        }

        /// <summary>
        /// 附件以流的形式出现并检查是否为图片
        /// </summary>
        public static void CheckAndProcessImage(AttachmentBase attachmentBase, Stream stream)
        {
            if (attachmentBase.IsImage)
            {
                try
                {
                    // Any failure while reading or checking the image is swallowed, and Width,
                    // Height and ContentType keep their previous values.
                    ImageInfo imageInfo = new ImageInfo(stream);
                    imageInfo.Check();
                    attachmentBase.Width = imageInfo.Width;
                    attachmentBase.Height = imageInfo.Height;
                    attachmentBase.ContentType = imageInfo.MimeType;
                }
                catch { }
            }
        }

        #endregion

        #region 缓存

        /// <summary>
        /// 获取当前附件对象缓存Key
        /// </summary>
        private string GetCacheKey_Attachment(int attachmentID)
        {
            // The key is the manager's prefix, then "_A:" and the ID; prefix "Blog" with ID 7
            // gives "Blog_A:7".
            return string.Format("{0}_A:{1}", this.CacheKeyPrefix, attachmentID);
        }

        /// <summary>
        /// 获取保存指定内容或对象的附件IDs的缓存Key（使用地方：新增、删除、查询附件的部分重载）
        /// </summary>
        private string GetCacheKey_AttachmentsOfAssociateID(int associateID)
        {
            // The same prefix with "_OfA:" keys the cached ID list of an associate ID, so it
            // cannot collide with single-attachment keys.
            return string.Format("{0}_OfA:{1}", this.CacheKeyPrefix, associateID);
        }

        /// <summary>
        /// 获取保存指定用户对象产生的所有临时附件Key
        /// </summary>
        private string GetCacheKey_TemporaryAttachmentIDsOfUser(int userID)
        {
            // This key has no CacheKeyPrefix, so it is shared across all managers.
            return string.Format("TemporaryAttachments::UserID:{0}", userID);
        }

        #endregion
    }
}
