using System.IO;

namespace SpaceBuilder.Common
{
    /// <summary>
    /// A file in a FileStorageProvider's store.
    /// </summary>
    public interface IFile
    {
        /// <summary>
        /// A stream to read the file's content; the caller closes it.
        /// </summary>
        Stream OpenReadStream();
    }
}
