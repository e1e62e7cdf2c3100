/*
 * Serves a file on local disk as an IFile. FileStorageProvider.GetFile builds one only for a path
 * that exists, and each property queries the disk afresh whenever it is read.
 */
using System;
using System.IO;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A stored file on the local file system.
    /// </summary>
    public class FileSystemFile : IFile
    {
        public FileSystemFile(string fullLocalPath)
        {
            FullLocalPath = fullLocalPath;
        }

        public string FullLocalPath { get; private set; }

        public DateTime LastModified
        {
            get { return File.GetLastWriteTime(FullLocalPath); }
        }

        public int ContentLength
        {
            get { return (int)new FileInfo(FullLocalPath).Length; }
        }

        public Stream OpenReadStream()
        {
            // Other readers may open the file while this stream is open.
            return new FileStream(FullLocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
