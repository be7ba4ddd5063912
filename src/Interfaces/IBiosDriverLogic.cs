/*
 * Declares the two operations the plugin forwards to its logic object: building BIOS measurement
 * results and capturing an SPI image.
 */
using System;
using Torritix.TrustedDevice.Common;
using Torritix.TrustedDevice.Common.DataObjects;
using Torritix.TrustedDevice.Common.Interfaces;

namespace Torritix.TrustedDevice.Agent.Plugin.BIOSDriver.Interfaces
{
    /// <summary>
    ///     Defines BiosDriver Api.
    /// </summary>
    public interface IBiosDriverLogic
    {
        /// <summary>
        /// BiosDriverLogic requires a non-null biosInfoRspList and a non-empty nonce.
        /// </summary>
        BiosResultsList GetBiosResults(IBiosInformationResponseList biosInfoRspList, string imageId,
            string biosVersion, string serviceTag, string hardwareId, string additionalAuthData, string pem, string nonce);

        ImageCapturedArgs CaptureImage(ulong biosStartAddress, IImageStore imageStore, EventHandler<ImageCapturedArgs> onImageCaptured);
    }
}
