using System;

namespace Torritix.TrustedDevice.Common.Exceptions
{
    /// <summary>
    ///     A failure of the BIOS measurement driver, with its error code.
    /// </summary>
    public class DriverErrorException : Exception
    {
        public DriverErrorException(int errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
