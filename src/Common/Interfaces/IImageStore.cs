using System;
using System.IO;

namespace Torritix.TrustedDevice.Common.Interfaces
{
    /// <summary>
    ///     Formats of a stored image.
    /// </summary>
    public enum StoredImageFormat
    {
        SpiImage
    }

    /// <summary>
    ///     The agent's store of captured images.
    /// </summary>
    public interface IImageStore
    {
        /// <summary>
        ///     Stores the image; returns its path, id, SHA-256 hash, size and capture time.
        /// </summary>
        Tuple<string, string, string, long, DateTime> AddImageToStore(Stream image, StoredImageFormat format);
    }
}
