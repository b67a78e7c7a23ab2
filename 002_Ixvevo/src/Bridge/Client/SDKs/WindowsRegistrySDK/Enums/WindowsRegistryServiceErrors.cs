using Ixvevo.Bridge.Client.Error;
using System;
using System.Collections.Generic;
using System.Security;

namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums
{
    /// <summary>
    /// Windows Registry Service error types.
    /// Error Format: 8xxx (8 indicates Exception from Service, xxx is 000 through 999).
    /// </summary>
    public sealed class WindowsRegistryServiceErrors
    {
        #region constructors

        /// <summary>
        /// Initializes a new instance of the WindowsRegistryServiceErrors Constructor class.
        /// </summary>
        public WindowsRegistryServiceErrors() { }

        #endregion constructors
        #region public members

        /// <summary>
        /// 8001 - The function is not supported.
        /// </summary>
        public static int FunctionNotFoundError = ErrorParser.ServiceApplicationErrorCode(1);

        /// <summary>
        /// 8002 - A service internal error.
        /// </summary>
        public static int InternalError = ErrorParser.ServiceApplicationErrorCode(2);

        /// <summary>
        /// 8003 - KeyPath is null, empty, or whitespace.
        /// </summary>
        public static int KeyPathNullError = ErrorParser.ServiceApplicationErrorCode(3);

        /// <summary>
        /// 8004 - Key path doesn't exist.
        /// </summary>
        public static int KeyPathNotFoundError = ErrorParser.ServiceApplicationErrorCode(4);

        /// <summary>
        /// 8005 - Invalid operation on registry root key.
        /// </summary>
        public static int InvalidRootKeyError = ErrorParser.ServiceApplicationErrorCode(5);

        /// <summary>
        /// 8006 - No value name is specified
        /// </summary>
        public static int RegValueNameNullError = ErrorParser.ServiceApplicationErrorCode(6);

        /// <summary>
        /// 8007 - Invalid registry data type requested
        /// </summary>
        public static int InvalidRequestedValueDataType = ErrorParser.ServiceApplicationErrorCode(7);

        /// <summary>
        /// 8008 -  No value data is specified
        /// </summary>
        public static int WriteDataValueNullError = ErrorParser.ServiceApplicationErrorCode(8);

        /// <summary>
        /// 8009 - Registy key path on the service ignore list
        /// </summary>
        public static int KeyPathNotAllowedError = ErrorParser.ServiceApplicationErrorCode(9);

        /// <summary>
        /// Error messages keyed by error code.
        /// </summary>
        public static readonly Dictionary<int, string> ErrorMessages = new Dictionary<int, string>
        {
            { FunctionNotFoundError, "function is not supported"},
            { InternalError, "internal service error"},
            { KeyPathNullError,"unable to do operation with null key path"},
            { KeyPathNotFoundError, "unable to do operation key path {0} doesn't exist"},
            { InvalidRootKeyError,"unable to do operate path {0} with invalid root key path" },
            { RegValueNameNullError, "unable to do operation with null value name" },
            { InvalidRequestedValueDataType, "unable to do operation {0} is an invalid Registry Data Type" },
            { WriteDataValueNullError, "unable to do operation with null write data" },
            { KeyPathNotAllowedError, "unable to do operation {0} not allowed" }
        };

        #endregion public members
    }
}
