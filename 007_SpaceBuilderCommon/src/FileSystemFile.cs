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

        public Stream OpenReadStream()
        {
            return new FileStream(FullLocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);
        }
    }
}
