using System;
using System.Security.Cryptography;
using System.Text;
using Torritix.Client.Framework.Common;
using Torritix.TrustedDevice.TorritixBVInterface.Interfaces;

namespace Torritix.TrustedDevice.TorritixBVInterface
{
    /// <summary>
    ///     Reads the caller's public key and builds the auth data bound to each measurement.
    /// </summary>
    public class BiosAbstractLayer : IBiosAbstractLayer
    {
        private readonly ILogHelper _logHelper;

        public BiosAbstractLayer(ILogHelper logHelper)
        {
            _logHelper = logHelper ?? throw new ArgumentNullException(nameof(logHelper));
        }

        public string ServiceTag { get; set; }

        public string HardwareId { get; set; }

        public string TimeStamp { get; set; }

        /// <summary>
        ///     Fills the key's modulus and exponent and the Base64 SHA-256 of its SubjectPublicKeyInfo.
        /// </summary>
        public void RetrievePublicKeyInfo(string pem, ref string publicKeyHash, ref RSAParameters publicKeyParameters)
        {
            if (string.IsNullOrEmpty(pem))
            {
                throw new ArgumentNullException(nameof(pem));
            }

            using (var rsa = RSA.Create())
            {
                rsa.ImportFromPem(pem);
                publicKeyParameters = rsa.ExportParameters(false);
                publicKeyHash = Convert.ToBase64String(SHA256.HashData(rsa.ExportSubjectPublicKeyInfo()));
            }
            _logHelper.LogDebug("Public key hash: " + publicKeyHash);
        }

        /// <summary>
        ///     The UTF-8 bytes of the values joined by '|'.
        /// </summary>
        public byte[] GetPopulatedAdditionAuthData(string imageId, string biosVersion, string serviceTag, string hardwareId,
            string apiVersion, string additionalAuthData, string publicKeyHash, string timeStamp, string biosId)
        {
            return Encoding.UTF8.GetBytes(string.Join("|", imageId, biosVersion, serviceTag, hardwareId, apiVersion,
                additionalAuthData, publicKeyHash, timeStamp, biosId));
        }
    }
}
