using System.Collections.Generic;
using Torritix.TrustedDevice.Common.DataObjects;

namespace Torritix.TrustedDevice.Common.Interfaces
{
    /// <summary>
    ///     The BIOS regions to measure, one entry per BIOS.
    /// </summary>
    public interface IBiosInformationResponseList
    {
        List<BiosInformationResponse> ParameterBiosInformation { get; }
    }
}
