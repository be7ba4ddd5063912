// Stand-in for the agent's image store, which can't be had here: keeps each image as a file in a folder.
using System;
using System.IO;
using System.Security.Cryptography;
using Torritix.TrustedDevice.Common.Interfaces;

namespace Torritix.TrustedDevice.Common
{
    /// <summary>
    ///     Stores each image as a file named by a new id, with the format as its extension.
    /// </summary>
    public class ImageStore : IImageStore
    {
        private readonly string _folder;

        public ImageStore(string folder)
        {
            _folder = folder;
        }

        public Tuple<string, string, string, long, DateTime> AddImageToStore(Stream image, StoredImageFormat format)
        {
            Directory.CreateDirectory(_folder);
            var id = Guid.NewGuid().ToString();
            var path = Path.Combine(_folder, id + "." + format);
            using (var file = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite))
            {
                image.CopyTo(file);
                file.Position = 0;
                return Tuple.Create(path, id, Convert.ToHexStringLower(SHA256.HashData(file)), file.Length, DateTime.UtcNow);
            }
        }
    }
}
