using System.Collections.Generic;
using Torritix.TrustedDevice.Common.Interfaces;

namespace Torritix.TrustedDevice.Common.DataObjects
{
    /// <summary>
    ///     One BIOS to measure: where it starts and which regions of it to hash.
    /// </summary>
    public class BiosInformationResponse
    {
        public string BiosId { get; set; }

        public ulong BiosStartAddress { get; set; }

        public List<BiosHashRegion> BiosHashRegions { get; set; }

        /// <summary>
        ///     A hash algorithm name such as "SHA256".
        /// </summary>
        public string HashType { get; set; }
    }

    /// <summary>
    ///     A region to hash, as an offset from BiosStartAddress and a size.
    /// </summary>
    public class BiosHashRegion
    {
        public uint Offset { get; set; }

        public uint Size { get; set; }
    }

    /// <summary>
    ///     The list of BIOSes to measure.
    /// </summary>
    public class BiosInformationResponseList : IBiosInformationResponseList
    {
        public List<BiosInformationResponse> ParameterBiosInformation { get; set; } = new List<BiosInformationResponse>();
    }
}
