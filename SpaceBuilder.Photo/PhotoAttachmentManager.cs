using System.IO;

using SpaceBuilder.Common;

namespace SpaceBuilder.Photo
{
    /// <summary>
    /// The pictures of photos, in the "Photo" file storage: a member's pictures lie in his album's
    /// folder (the attachment's AssociateID is the album owner's ID), with the copies made at the
    /// sizes that PhotoConfiguration sets beside them. A photo keeps its picture's record in its
    /// own row, so there are no attachment records.
    /// </summary>
    public class PhotoAttachmentManager : AttachmentManager
    {
        private static readonly PhotoAttachmentManager instance = new PhotoAttachmentManager();

        private PhotoAttachmentManager()
        {
        }

        public static PhotoAttachmentManager Instance()
        {
            return instance;
        }

        /// <summary>
        /// None: RequireDataBaseStorage is false.
        /// </summary>
        public override AttachmentDataProvider DataProvider
        {
            get { return null; }
        }

        public override string StorageProviderName
        {
            get { return "Photo"; }
        }

        public override AttachmentSettings Settings
        {
            get { return PhotoConfiguration.Instance().AttachmentSettings; }
        }

        public override string CacheKeyPrefix
        {
            get { return "Photo"; }
        }

        public override bool RequireDataBaseStorage
        {
            get { return false; }
        }

        /// <summary>
        /// Deletes the member's album folder with all its pictures.
        /// </summary>
        public override void DeleteAttachmentsByOwnerID(int ownerID)
        {
            FileStorageProvider.Instance(StorageProviderName).DeleteDirectory(GetStorageRelativePath(ownerID));
        }

        /// <summary>
        /// The picture at the size of the image type, made from the stored picture on first use and
        /// kept as "{name}-{imageType}{extension}"; the stored picture itself for Original. Null
        /// when the picture is not stored or the image type is unknown.
        /// </summary>
        public IFile GetResizedPhoto(Attachment attachment, PhotoImageType imageType)
        {
            if (imageType == PhotoImageType.Original)
                return attachment.File;
            ImageSettings imageSettings = GetImageSettings(imageType);
            if (imageSettings == null)
                return null;

            FileStorageProvider storage = FileStorageProvider.Instance(StorageProviderName);
            string relativePath = attachment.GetRelativePath();
            string resizedFileName = Path.GetFileNameWithoutExtension(attachment.FileName) + "-" + imageType + Path.GetExtension(attachment.FileName);

            IFile resized = storage.GetFile(relativePath, resizedFileName);
            if (resized != null)
                return resized;

            // Sizes with a watermark are made from the stored (watermarked) picture, the others
            // from the copy kept without it, if there is one.
            IFile source = imageSettings.EnabledWatermark ? null : storage.GetFile(relativePath, attachment.GetOriginalFileName());
            if (source == null)
                source = attachment.File;
            if (source == null)
                return null;

            // HandleImage sets the size it made on the settings, so it gets a copy of them.
            ImageSettings settings = new ImageSettings(imageSettings.Width, imageSettings.Height, imageSettings.KeepAspectRatio);
            settings.EnabledCrop = imageSettings.EnabledCrop;
            settings.Quality = imageSettings.Quality;
            string fileExtension;
            using (Stream sourceStream = source.OpenReadStream())
            using (Stream resizedStream = ImageUtils.HandleImage(sourceStream, settings, out fileExtension))
            {
                storage.AddOrUpdateFile(relativePath, resizedFileName, resizedStream);
            }
            return storage.GetFile(relativePath, resizedFileName);
        }

        private static ImageSettings GetImageSettings(PhotoImageType imageType)
        {
            PhotoConfiguration configuration = PhotoConfiguration.Instance();
            switch (imageType)
            {
                case PhotoImageType.Icon:
                    return configuration.IconImageSettings;
                case PhotoImageType.Thumbnail:
                    return configuration.ThumbnailImageSettings;
                case PhotoImageType.SecondaryThumbnail:
                    return configuration.SecondaryThumbnailImageSettings;
                case PhotoImageType.Slideshow:
                    return configuration.SlideshowImageSettings;
                case PhotoImageType.Details:
                    return configuration.DetailsImageSettings;
                case PhotoImageType.Large:
                    return configuration.LargeImageSettings;
                case PhotoImageType.ChannelSlideshow:
                    return configuration.ChannelSlideshowImageSettings;
                default:
                    return null;
            }
        }
    }
}
