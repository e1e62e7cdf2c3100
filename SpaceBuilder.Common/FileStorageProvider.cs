using System.Collections.Generic;
using System.IO;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A named store of files: the folder Uploads/{name} of the site. Paths given to its members
    /// are relative to that folder.
    /// </summary>
    public class FileStorageProvider
    {
        private static readonly Dictionary<string, FileStorageProvider> providers = new Dictionary<string, FileStorageProvider>();
        private static readonly object lockObject = new object();

        private readonly string storageRootPath;
        private readonly string storageRootUrl;

        private FileStorageProvider(string providerName)
        {
            storageRootPath = SPBConfig.MapPath("~/Uploads/" + providerName);
            storageRootUrl = "~/Uploads/" + providerName + "/";
        }

        /// <summary>
        /// Whether the files may be linked to where they lie: the site serves its Uploads folder
        /// itself, unless it serves files only to its own pages (anti-leech).
        /// </summary>
        public bool EnableDirectlyUrl
        {
            get { return !SPBConfig.Instance().EnableAntiLeech; }
        }

        /// <summary>
        /// The site's URL of the file, such as "/Uploads/{name}/000/000/001/photo.jpg".
        /// </summary>
        public string GetDirectlyUrl(string relativePath, string fileName)
        {
            string path = string.IsNullOrEmpty(relativePath) ? fileName : relativePath.Replace('\\', '/').TrimEnd('/') + "/" + fileName;
            return SpaceBuilder.Utils.WebUtils.ResolveUrl(storageRootUrl + path);
        }

        public static FileStorageProvider Instance(string providerName)
        {
            lock (lockObject)
            {
                FileStorageProvider provider;
                if (!providers.TryGetValue(providerName, out provider))
                {
                    provider = new FileStorageProvider(providerName);
                    providers[providerName] = provider;
                }
                return provider;
            }
        }

        /// <summary>
        /// Joins the folder names into a relative path, creates that folder and returns the path.
        /// </summary>
        public string MakeDirectory(params string[] directoryNames)
        {
            string relativePath = Path.Combine(directoryNames);
            Directory.CreateDirectory(GetFullPath(relativePath));
            return relativePath;
        }

        /// <summary>
        /// Writes the whole stream (from its start, when it can seek) to the file, replacing any
        /// file of that name.
        /// </summary>
        public void AddOrUpdateFile(string relativePath, string fileName, Stream contentStream)
        {
            string directory = GetFullPath(relativePath);
            Directory.CreateDirectory(directory);

            if (contentStream.CanSeek)
                contentStream.Position = 0;
            using (FileStream file = new FileStream(Path.Combine(directory, fileName), FileMode.Create, FileAccess.Write))
            {
                contentStream.CopyTo(file);
            }
        }

        /// <summary>
        /// The file, or null when there is none.
        /// </summary>
        public IFile GetFile(string relativePath, string fileName)
        {
            string fullPath = Path.Combine(GetFullPath(relativePath), fileName);
            if (!File.Exists(fullPath))
                return null;
            return new FileSystemFile(fullPath);
        }

        public void Delete(string relativePath, string fileName)
        {
            string fullPath = Path.Combine(GetFullPath(relativePath), fileName);
            if (File.Exists(fullPath))
                File.Delete(fullPath);
        }

        /// <summary>
        /// Deletes the file and the copies kept beside it, whose names add "-..." to its name:
        /// "photo.jpg" also takes "photo-original.jpg".
        /// </summary>
        public void Deletes(string relativePath, string fileName)
        {
            Delete(relativePath, fileName);

            string directory = GetFullPath(relativePath);
            if (!Directory.Exists(directory))
                return;
            string copies = Path.GetFileNameWithoutExtension(fileName) + "-*";
            foreach (string copy in Directory.GetFiles(directory, copies))
                File.Delete(copy);
        }

        /// <summary>
        /// Deletes the folder with all it holds.
        /// </summary>
        public void DeleteDirectory(string relativePath)
        {
            string directory = GetFullPath(relativePath);
            if (Directory.Exists(directory))
                Directory.Delete(directory, true);
        }

        private string GetFullPath(string relativePath)
        {
            return Path.Combine(storageRootPath, relativePath);
        }
    }
}
