using System;

namespace FlasherGui
{
    /// <summary>
    /// Errors the update server reports for a session request, one bit each.
    /// </summary>
    [Flags]
    public enum ServerError
    {
        NoError = 0,
        Ok = 0,
        HardwareIDNotValid = 1,
        TimestampMismatch = 2,
        TooManyFailures = 4
    }
}
