namespace Torritix.TrustedDevice.TorritixBVInterface
{
    /// <summary>
    ///     The driver's encrypted measurement of one BIOS.
    /// </summary>
    public class MeasureResult
    {
        public uint hashSize;
        public byte[] encryptedKeyAndNonce;
        public byte[] regionData;
        public byte[] tag;
    }
}
