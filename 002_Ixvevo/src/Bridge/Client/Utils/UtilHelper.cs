using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Logging;

namespace Ixvevo.Bridge.Client.Utils
{
    /// <summary>
    /// Builds the exceptions of one capability from its error table and logs each through the
    /// event source it is given.
    /// </summary>
    public class UtilHelper
    {
        private readonly IHsaEventSource eventSource;

        public UtilHelper(IHsaEventSource eventSource, Dictionary<int, string> errorMessages)
        {
            this.eventSource = eventSource;
            ErrorHelper = new RpcErrorHelper(errorMessages);
        }

        /// <summary>
        /// The error table's messages.
        /// </summary>
        public RpcErrorHelper ErrorHelper { get; }

        /// <summary>
        /// An exception raised in the client itself, logged as an error with the service's internal
        /// error code.
        /// </summary>
        public Exception GenerateException(string methodName, string message, Exception innerException)
        {
            return GenerateException(methodName, message, innerException, ErrorParser.ServiceApplicationErrorCode(2), EventLevel.Error);
        }

        /// <summary>
        /// Logs "methodName: message" at the level and returns the exception to throw; its HResult
        /// is the error code.
        /// </summary>
        public Exception GenerateException(string methodName, string message, Exception innerException, int errorCode, EventLevel eventLevel = EventLevel.Error)
        {
            eventSource.Message(eventLevel, methodName, $"error {errorCode}: {message}");
            return new RpcServiceException($"{methodName}: {message}", innerException, errorCode);
        }
    }
}
