/*
 * Carries one capture's store id, path, SHA-256, byte size and time. The tests check that the same
 * object is returned and handed to the event handler.
 */
using System;

namespace Torritix.TrustedDevice.Common.DataObjects
{
    /// <summary>
    ///     Tells of an image stored by CaptureImage.
    /// </summary>
    public class ImageCapturedArgs : EventArgs
    {
        public ImageCapturedArgs(string imageId, string imagePath, string imageHash, long imageSize, DateTime capturedAt)
        {
            ImageId = imageId;
            ImagePath = imagePath;
            ImageHash = imageHash;
            ImageSize = imageSize;
            CapturedAt = capturedAt;
        }

        public string ImageId { get; }

        public string ImagePath { get; }

        public string ImageHash { get; }

        public long ImageSize { get; }

        public DateTime CapturedAt { get; }
    }
}
