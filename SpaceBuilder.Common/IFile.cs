using System;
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

        /// <summary>
        /// When the file was last written.
        /// </summary>
        DateTime LastModified { get; }

        /// <summary>
        /// The file's size in bytes.
        /// </summary>
        int ContentLength { get; }
    }
}
