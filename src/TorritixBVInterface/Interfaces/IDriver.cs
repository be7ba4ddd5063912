using System.Collections.Generic;
using Torritix.TrustedDevice.Common.DataObjects;
using Torritix.TrustedDevice.Common.Interfaces;

namespace Torritix.TrustedDevice.TorritixBVInterface.Interfaces
{
    /// <summary>
    ///     The BIOS measurement driver.
    /// </summary>
    public interface IDriver
    {
        void Open();

        void Close();

        string GetApiVersion();

        /// <summary>
        ///     Hashes the regions and encrypts the digests for the RSA public key given as modulus and exponent.
        /// </summary>
        void MeasureBios(ulong biosStartAddress, List<BiosHashRegion> biosHashRegions, string hashType, byte[] modulus,
            byte[] exponent, byte[] additionalAuthData, out uint hashSize, out byte[] rsaEncryptedKeyAndNonce,
            out byte[] biosEncryptedRegions, out byte[] encryptedTag);

        /// <summary>
        ///     MeasureBios for each entry, with the auth data at the same index.
        /// </summary>
        List<MeasureResult> MeasureBiosMultiple(IBiosInformationResponseList biosInfoRspList,
            List<byte[]> additionalAuthDataList, byte[] modulus, byte[] exponent);

        /// <summary>
        ///     Reads count bytes of flash at address into buffer.
        /// </summary>
        void ReadSpi(uint address, byte[] buffer, int offset, int count);
    }
}
