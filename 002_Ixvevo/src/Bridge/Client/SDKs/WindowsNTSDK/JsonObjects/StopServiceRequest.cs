/*
 * Request payload for stopping a Windows service, used by WindowsNTHelper.StopNTServiceAsync.
 * ServiceName is a public field rather than a property, but its JsonProperty attribute still makes
 * Json.NET emit it as serviceName. A null or empty name throws in the constructor.
 */
#pragma warning disable 1591

using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.JsonObjects
{
    /// <summary>
    /// The "StopNTService" request object.
    /// JSON: { "type":"StopNTService", "serviceName":"HpTouchpointAnalyticsService"}
    /// </summary>
    public sealed class StopServiceRequest
    {
        #region public properties

        /// <summary>
        /// Service Name
        /// </summary>
        [JsonProperty(PropertyName = NTSDKConstants.ServiceNameJsonName)]
        public string ServiceName;

        #endregion

        #region Constructors

        public StopServiceRequest(string inServiceName)
        {
            const string methodName = nameof(StopServiceRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsNTServiceErrors.ErrorMessages);

            // Rejects null or "" only; a name of spaces reaches the RPC call.
            if (string.IsNullOrEmpty(inServiceName))
            {
                var ex = new ArgumentNullException(nameof(ServiceName));
                // The thrown exception comes from UtilHelper, constructed with the NT service
                // error messages, wrapping the ArgumentNullException.
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }
            this.ServiceName = inServiceName;

        }
        #endregion Constructors
    }
}
