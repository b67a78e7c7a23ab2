using Ixvevo.Bridge.Client.Error;
using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums
{
    /// <summary>
    /// Print Scan Doctor service error types.
    /// Error Format: 8xxx (8 indicates Exception from Service, xxx is 000 through 999).
    /// </summary>
    public sealed class PsdrServiceErrors
    {
        public static int FunctionNotFoundError = ErrorParser.ServiceApplicationErrorCode(1);
        public static int InternalError = ErrorParser.ServiceApplicationErrorCode(2);
        public static int ParameterMissingError = ErrorParser.ServiceApplicationErrorCode(3);
        public static int PrintQueueNotFoundError = ErrorParser.ServiceApplicationErrorCode(4);
        public static int TaskNotFoundError = ErrorParser.ServiceApplicationErrorCode(5);

        /// <summary>
        /// Error messages keyed by error code.
        /// </summary>
        public static readonly Dictionary<int, string> ErrorMessages = new Dictionary<int, string>
        {
            { FunctionNotFoundError, "function {0} is not supported" },
            { InternalError, "internal service error" },
            { ParameterMissingError, "parameter {0} must be specified" },
            { PrintQueueNotFoundError, "unable to do operation print queue {0} doesn't exist" },
            { TaskNotFoundError, "unable to do operation task {0} doesn't exist" }
        };
    }
}
