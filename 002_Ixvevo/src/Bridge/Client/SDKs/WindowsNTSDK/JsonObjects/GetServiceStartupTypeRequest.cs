/*
 * Builds the request payload for reading a Windows service's startup type. The constructor rejects
 * a null or empty name before anything is sent. Json.NET then writes the object as one serviceName
 * member for WindowsNTHelper.GetNTServiceStartupTypeAsync.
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
    /// The "GetNTServiceStartupType" request object.
    /// JSON: { "type":"GetNTServiceStartupType", "serviceName":"HpTouchpointAnalyticsService"}
    /// </summary>
    public sealed class GetServiceStartupTypeRequest
    {
        #region public properties

        /// <summary>
        /// Service Name
        /// </summary>
        [JsonProperty(PropertyName = NTSDKConstants.ServiceNameJsonName)]
        public string ServiceName { get; set; }

        #endregion

        #region Constructors

        public GetServiceStartupTypeRequest(string inServiceName)
        {
            const string methodName = nameof(StartServiceRequest);
            // The helper is built per call with the NT service error table, so the exception
            // raised below is shaped by that table.
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsNTServiceErrors.ErrorMessages);

            // Null and "" both take this path; a whitespace-only name such as " " passes and is
            // sent as is.
            if (string.IsNullOrEmpty(inServiceName))
            {
                var ex = new ArgumentNullException(nameof(ServiceName));
                // The ArgumentNullException message carries the parameter name "ServiceName";
                // GenerateException builds the exception that is actually thrown from it.
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }
            this.ServiceName = inServiceName;

        }
        #endregion Constructors
    }
}
