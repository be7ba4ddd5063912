/*
 * Does the work behind the plugin: it measures BIOS regions through an IDriver using an RSA public
 * key taken from PEM text, and it copies the top of the 32-bit address space into an image store.
 * Both operations hold the same lock and wrap all driver use in Open and a Close in finally, so
 * only one driver session runs at a time per instance. GetBiosResults gets key data and per-region
 * additional authenticated data from the abstract layer. It measures once for a single region or
 * in one batch for several, then turns each result into a BiosResults entry with Base64 payloads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Security.Cryptography;
using DCF.Common;
using Torritix.Client.Framework.Agent;
using Torritix.Client.Framework.Common;
using Torritix.TrustedDevice.Agent.Plugin.BIOSDriver.Interfaces;
using Torritix.TrustedDevice.Common;
using Torritix.TrustedDevice.Common.DataObjects;
using Torritix.TrustedDevice.Common.Exceptions;
using Torritix.TrustedDevice.Common.Interfaces;
using Torritix.TrustedDevice.TorritixBVInterface;
using Torritix.TrustedDevice.TorritixBVInterface.Interfaces;

namespace Torritix.TrustedDevice.Agent.Plugin.BIOSDriver
{
    /// <summary>
    ///     BIOS driver Logic class - implements BIOS driver plugin functionality logic
    /// </summary>
    public class BiosDriverLogic : IBiosDriverLogic
    {
        private readonly IDriver _biosMeasurement;
        private readonly IBiosAbstractLayer _biosAbstractLayer;
        /// <summary>
        /// Guards every Open–Close session on the driver and is shared by GetBiosResults and
        /// CaptureImage.
        /// </summary>
        private readonly object _driverSyncObject = new object();
        private readonly ILogHelper _logHelper;

        /// <summary>
        ///     BiosDriverLogic constructor
        /// </summary>
        /// <param name="logHelper"></param>
        /// <param name="biosMeasurements"></param>
        public BiosDriverLogic(ILogHelper logHelper, IDriver biosMeasurements, IBiosAbstractLayer biosAbstractLayer)
        {
            _logHelper = logHelper ?? throw new ArgumentNullException(nameof(logHelper));
            _biosMeasurement = biosMeasurements ?? throw new ArgumentNullException(nameof(biosMeasurements));
            _biosAbstractLayer = biosAbstractLayer ?? throw new ArgumentNullException(nameof(biosAbstractLayer));
        }

        /// <summary>
        ///     Implementation of IBiosDriverLogic.GetBiosResults
        /// </summary>
        /// <param name="biosInfoRspList"></param>
        /// <param name="additionalAuthData"></param>
        /// <returns></returns>
        public BiosResultsList GetBiosResults(IBiosInformationResponseList biosInfoRspList, string imageId,
            string biosVersion, string serviceTag, string hardwareId, string additionalAuthData, string pem, string nonce)
        {
            // These checks run before the lock and the try, so they surface to the caller as
            // ArgumentNullException rather than being wrapped.
            if (biosInfoRspList == null)
            {
                throw new ArgumentNullException(nameof(biosInfoRspList));
            }

            // The test gold-image passes an empty nonce, so we'll do a null or empty test
            if (string.IsNullOrEmpty(nonce)) {
                throw new ArgumentNullException(nameof(nonce));
            }

            _logHelper.LogInfo("Calling BIOS measurement service to obtain BIOS measurement");

            var biosResultsList = new BiosResultsList();

            string publicKeyHash = null;
            RSAParameters publicKeyParameters = new RSAParameters();

            lock (_driverSyncObject)
            {
                // Everything inside this try leaves as DriverErrorException, including argument
                // errors from the driver or the abstract layer. A Win32Exception keeps its
                // NativeErrorCode and any other exception gets code 0.
                try
                {
                    _biosMeasurement.Open();

                    var apiVer = _biosMeasurement.GetApiVersion();

                    // Taken once, so the auth data of every region and the TimeStamp of every
                    // result carry the identical string.
                    string timeStamp = DateTime.UtcNow.ToString(
                        "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);

                    // Fills publicKeyHash and publicKeyParameters by ref from the PEM text. The
                    // modulus and exponent then go to the driver, and the hash goes into the auth
                    // data and the results.
                    _biosAbstractLayer.RetrievePublicKeyInfo(pem, ref publicKeyHash, ref publicKeyParameters);

                    List<MeasureResult> measurementResults;

                    // Exactly one region uses the single MeasureBios call. Any other count, zero
                    // included, goes through MeasureBiosMultiple with one auth-data buffer per
                    // entry in list order.
                    if (biosInfoRspList.ParameterBiosInformation.Count == 1)
                    {

                        // Single Parameters
                        BiosInformationResponse biosInfoRsp = biosInfoRspList.ParameterBiosInformation[0];

                        var biosAddlAuthData = _biosAbstractLayer.GetPopulatedAdditionAuthData(imageId, biosVersion, serviceTag, hardwareId,
                            apiVer, additionalAuthData, publicKeyHash, timeStamp, biosInfoRsp.BiosId);

                        // obtain BIOS measurement via single call
                        _biosMeasurement.MeasureBios(biosInfoRsp.BiosStartAddress, biosInfoRsp.BiosHashRegions,
                            biosInfoRsp.HashType, publicKeyParameters.Modulus, publicKeyParameters.Exponent,
                            biosAddlAuthData, out var hashSize, out var rsaEncryptedKeyAndNonce, out var biosEncryptedRegions,
                            out var encryptedTag);

                        // Wraps the out values in a one-element list so the result loop below
                        // handles both paths the same way.
                        measurementResults = new List<MeasureResult>
                        {
                            new MeasureResult
                            {
                                hashSize          = hashSize,
                                encryptedKeyAndNonce = rsaEncryptedKeyAndNonce,
                                regionData        = biosEncryptedRegions,
                                tag               = encryptedTag
                            }
                        };
                    }
                    else
                    {
                        // Multiple BIOS Regions, SPI Flash

                        var biosAddlAuthDataList = new List<byte[]>();

                        // Builds auth data per entry, differing only by BiosId, so buffer i
                        // belongs to entry i of ParameterBiosInformation.
                        foreach (BiosInformationResponse item in biosInfoRspList.ParameterBiosInformation)
                        {
                            byte[] authData = _biosAbstractLayer.GetPopulatedAdditionAuthData(imageId, biosVersion, serviceTag, hardwareId,
                                apiVer, additionalAuthData, publicKeyHash, timeStamp, item.BiosId);

                            biosAddlAuthDataList.Add(authData);
                        }

                        // obtain BIOS measurement via multiple call
                        measurementResults = _biosMeasurement.MeasureBiosMultiple(
                            biosInfoRspList, biosAddlAuthDataList, publicKeyParameters.Modulus, publicKeyParameters.Exponent);
                    }

                    biosResultsList.ApiVersion = apiVer;
                    // These values are stored on the abstract layer and read back from it when
                    // each result is built below.
                    _biosAbstractLayer.ServiceTag = serviceTag;
                    _biosAbstractLayer.HardwareId = hardwareId;
                    _biosAbstractLayer.TimeStamp = timeStamp;

                    // cnt pairs result i with ParameterBiosInformation[i] to get its BiosId. The
                    // driver must therefore return results in input order and no more of them than
                    // there are entries, or the index throws and is wrapped as
                    // DriverErrorException.
                    var cnt = 0;
                    foreach (var measurementResult in measurementResults)
                    {

                        // Sizes are raw byte counts while the data fields are Base64; for example,
                        // a 256-byte encrypted key gives RsaEncryptedKeySize 256 and a
                        // 344-character RsaEncryptedKey.
                        var item = new BiosResults
                        {
                            ApiVersion = apiVer,
                            BiosId = biosInfoRspList.ParameterBiosInformation[cnt].BiosId,
                            PublicKeyHash   = publicKeyHash,
                            ImageId = imageId,
                            BiosVersion = biosVersion,
                            HashSizeInBytes = (int)measurementResult.hashSize,
                            RsaEncryptedKeySize = measurementResult.encryptedKeyAndNonce.Length,
                            RsaEncryptedKey = Convert.ToBase64String(measurementResult.encryptedKeyAndNonce),
                            EncryptedBiosDataSize = measurementResult.regionData.Length,
                            EncryptedBiosData = Convert.ToBase64String(measurementResult.regionData),
                            EncryptedTagDataSize = measurementResult.tag.Length,
                            EncryptedTagData = Convert.ToBase64String(measurementResult.tag),
                            TimeStamp = _biosAbstractLayer.TimeStamp,
                            Nonce = nonce,
                            EndpointIds = new List<EndpointIdentifier>
                            {
                                new EndpointIdentifier("serviceTag", _biosAbstractLayer.ServiceTag),
                                new EndpointIdentifier("hardwareId", _biosAbstractLayer.HardwareId)
                            }
                        };

                        biosResultsList.ResultsList.Add(item);
                        cnt++;
                    }
                }
                catch (Win32Exception exc)
                {
                    throw new DriverErrorException(exc.NativeErrorCode, "Failed to obtain BIOS measurement", exc);
                }
                catch (Exception exc)
                {
                    throw new DriverErrorException(0, "Failed to obtain BIOS measurement", exc);
                }
                finally
                {
                    // Runs on success and failure alike, so the driver is closed before the lock
                    // is released.
                    _biosMeasurement.Close();
                }
            }
            return biosResultsList;
        }

        /// <summary>
        ///     Implementation of IBiosDriverLogic.CaptureImage
        /// </summary>
        /// <param name="biosStartAddress"></param>
        /// <param name="imageStore"></param>
        /// <param name="onImageCaptured"></param>
        /// <returns></returns>
        public ImageCapturedArgs CaptureImage(ulong biosStartAddress, IImageStore imageStore,
            EventHandler<ImageCapturedArgs> onImageCaptured)
        {
            // Only imageStore is checked; a null onImageCaptured just skips the callback.
            if (imageStore == null)
            {
                throw new ArgumentNullException(nameof(imageStore));
            }

            ImageCapturedArgs args;
            // Convert.ToUInt32 throws OverflowException for an address above uint.MaxValue, before
            // the lock is taken or the driver is opened.
            var start = Convert.ToUInt32(biosStartAddress);
            lock (_driverSyncObject)
            {
                try
                {
                    _biosMeasurement.Open();
                    using (var stream = new SpiStream(_biosMeasurement, false))
                    {
                        // The length is 2^32 minus start, so the range reaches the end of the
                        // 32-bit address space: start 0xFF000000 gives 0x01000000 bytes (16 MiB).
                        // A start of 0 gives 2^32, which Convert.ToUInt32 rejects with
                        // OverflowException.
                        var ranges = new List<SpiStreamRangeDescriptor>
                        {
                            new SpiStreamRangeDescriptor(start, Convert.ToUInt32(uint.MaxValue + 1UL - start))
                        };
                        stream.AddRangeList(ranges);
                        // The store reads the stream while the lock is held and the driver is
                        // open; Item2 of the returned tuple is passed before Item1.
                        var result = imageStore.AddImageToStore(stream, StoredImageFormat.SpiImage);
                        args = new ImageCapturedArgs(result.Item2, result.Item1, result.Item3, result.Item4, result.Item5);
                        if (onImageCaptured != null)
                        {
                            // The callback runs synchronously on the calling thread while the lock
                            // is held and the stream is still open.
                            onImageCaptured(this, args);
                        }
                    }
                }
                finally
                {
                    // With no catch clauses, driver and store exceptions propagate unwrapped after
                    // Close has run, unlike in GetBiosResults.
                    _biosMeasurement.Close();
                }
            }

            return args;
        }
    }
}
