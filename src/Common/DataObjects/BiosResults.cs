/*
 * Holds what GetBiosResults returns: the driver's API version and one BiosResults per measured
 * BIOS. Each result has the encrypted key, digests and tag, plus the plain fields a verifier needs
 * to rebuild the auth data. The caller's additional auth data itself is not carried, so a verifier
 * must already hold it. EndpointIdentifier values are set only through its constructor.
 */
using System.Collections.Generic;

namespace Torritix.TrustedDevice.Common.DataObjects
{
    /// <summary>
    ///     The results of one GetBiosResults call.
    /// </summary>
    public class BiosResultsList
    {
        public string ApiVersion { get; set; }

        public List<BiosResults> ResultsList { get; set; } = new List<BiosResults>();
    }

    /// <summary>
    ///     The encrypted measurement of one BIOS.
    /// </summary>
    public class BiosResults
    {
        public string ApiVersion { get; set; }

        public string BiosId { get; set; }

        public string PublicKeyHash { get; set; }

        public string ImageId { get; set; }

        public string BiosVersion { get; set; }

        public int HashSizeInBytes { get; set; }

        public int RsaEncryptedKeySize { get; set; }

        /// <summary>
        /// The tests decrypt this with RSA-OAEP SHA-256 to 44 bytes: a 32-byte AES-GCM key followed
        /// by a 12-byte GCM nonce.
        /// </summary>
        public string RsaEncryptedKey { get; set; }

        public int EncryptedBiosDataSize { get; set; }

        public string EncryptedBiosData { get; set; }

        public int EncryptedTagDataSize { get; set; }

        public string EncryptedTagData { get; set; }

        public string TimeStamp { get; set; }

        /// <summary>
        /// This is the caller's nonce string, echoed back, not the GCM nonce.
        /// </summary>
        public string Nonce { get; set; }

        /// <summary>
        /// The tests read index 0 as the service tag and index 1 as the hardware id when rebuilding
        /// auth data, so the order matters.
        /// </summary>
        public List<EndpointIdentifier> EndpointIds { get; set; }
    }

    /// <summary>
    ///     A named identifier of the endpoint.
    /// </summary>
    public class EndpointIdentifier
    {
        public EndpointIdentifier(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public string Value { get; }
    }
}
