using Ixvevo.Bridge.Client.Error;
using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums
{
    /// <summary>
    /// Windows NT Service error types.
    /// Error Format: 8xxx (8 indicates Exception from Service, xxx is 000 through 999).
    /// </summary>
    public sealed class WindowsNTServiceErrors
    {
        public static int FunctionNotFoundError = ErrorParser.ServiceApplicationErrorCode(1);
        public static int InternalError = ErrorParser.ServiceApplicationErrorCode(2);
        public static int ServiceNameNullError = ErrorParser.ServiceApplicationErrorCode(3);
        public static int ServiceNotFoundError = ErrorParser.ServiceApplicationErrorCode(4);
        public static int ElevationDeclinedError = ErrorParser.ServiceApplicationErrorCode(5);
        public static int ElevationTimeoutError = ErrorParser.ServiceApplicationErrorCode(6);

        /// <summary>
        /// Error messages keyed by error code.
        /// </summary>
        public static readonly Dictionary<int, string> ErrorMessages = new Dictionary<int, string>
        {
            { FunctionNotFoundError, "function is not supported" },
            { InternalError, "internal service error" },
            { ServiceNameNullError, "unable to do operation with null service name" },
            { ServiceNotFoundError, "unable to do operation service {0} doesn't exist" },
            { ElevationDeclinedError, "unable to start service {0}: the user declined to elevate" },
            { ElevationTimeoutError, "unable to start service {0}: the elevation prompt timed out" }
        };
    }
}
