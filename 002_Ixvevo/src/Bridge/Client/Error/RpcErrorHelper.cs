using System;
using System.Collections.Generic;

namespace Ixvevo.Bridge.Client.Error
{
    /// <summary>
    /// Error codes the elevated service sends: 8xxx, where 8 marks an exception from the service
    /// and xxx is the service's own index.
    /// </summary>
    public static class ErrorParser
    {
        private const int ServiceApplicationErrorBase = 8000;

        public static int ServiceApplicationErrorCode(int index)
        {
            return ServiceApplicationErrorBase + index;
        }
    }

    /// <summary>
    /// Turns an error code of the service into the message of one capability's error table.
    /// </summary>
    public class RpcErrorHelper
    {
        private readonly Dictionary<int, string> errorMessages;

        public RpcErrorHelper(Dictionary<int, string> errorMessages)
        {
            this.errorMessages = errorMessages;
        }

        /// <summary>
        /// The table's message with its {0}, {1}… filled from the arguments; a code the table
        /// lacks gives a message naming the code.
        /// </summary>
        public string GetErrorMessage(int errorCode, params object[] arguments)
        {
            string message;
            if (!errorMessages.TryGetValue(errorCode, out message))
            {
                return "service error " + errorCode;
            }
            return string.Format(message, arguments);
        }
    }

    /// <summary>
    /// A failed capability call; HResult is the service's error code.
    /// </summary>
    public class RpcServiceException : Exception
    {
        public RpcServiceException(string message, Exception innerException, int errorCode) : base(message, innerException)
        {
            HResult = errorCode;
        }
    }
}
