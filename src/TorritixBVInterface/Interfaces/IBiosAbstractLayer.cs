/*
 * Declares key parsing and auth-data building. RetrievePublicKeyInfo fills its two ref arguments.
 * A verifier must pass GetPopulatedAdditionAuthData the same nine values in the same order, or
 * AES-GCM decryption fails.
 */
using System.Security.Cryptography;

namespace Torritix.TrustedDevice.TorritixBVInterface.Interfaces
{
    /// <summary>
    ///     Prepares the key and the auth data for the driver.
    /// </summary>
    public interface IBiosAbstractLayer
    {
        string ServiceTag { get; set; }

        string HardwareId { get; set; }

        string TimeStamp { get; set; }

        void RetrievePublicKeyInfo(string pem, ref string publicKeyHash, ref RSAParameters publicKeyParameters);

        byte[] GetPopulatedAdditionAuthData(string imageId, string biosVersion, string serviceTag, string hardwareId,
            string apiVersion, string additionalAuthData, string publicKeyHash, string timeStamp, string biosId);
    }
}
