/*
 * Declares the plug-in's two calls: measuring BIOS regions into results encrypted for a caller's
 * PEM public key and tagged with a nonce, and capturing flash from an address into an image store.
 */
using System;
using Torritix.TrustedDevice.Common.DataObjects;

namespace Torritix.TrustedDevice.Common.Interfaces
{
    /// <summary>
    ///     The BIOS driver plug-in as the agent calls it.
    /// </summary>
    public interface IBiosDriverPlugin
    {
        BiosResultsList GetBiosResults(IBiosInformationResponseList biosInfoRspList, string imageId,
            string biosVersion, string serviceTag, string hardwareId, string additionalAuthData, string pem, string nonce);

        ImageCapturedArgs CaptureImage(ulong biosStartAddress, IImageStore imageStore, EventHandler<ImageCapturedArgs> onImageCaptured);
    }
}
