/*
 * Request payload for starting a Windows service, consumed by WindowsNTHelper.StartNTServiceAsync.
 * Construction fails on a null or empty name. A successful instance serializes to just the
 * serviceName member.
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
    /// The "StartNTService" request object.
    /// JSON: { "type":"StartNTService", "serviceName":"HpTouchpointAnalyticsService"}
    /// </summary>
    public sealed class StartServiceRequest
    {
        #region public properties

        /// <summary>
        /// Service Name
        /// </summary>
        [JsonProperty(PropertyName = NTSDKConstants.ServiceNameJsonName)]
        public string ServiceName { get; set; }
        #endregion

        #region Constructors

        public StartServiceRequest(string inServiceName)
        {
            // The label passed to GenerateException below, identifying where the failure came
            // from.
            const string methodName = nameof(StartServiceRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsNTServiceErrors.ErrorMessages);

            // Both null and "" are refused; whitespace is not trimmed or checked.
            if (string.IsNullOrEmpty(inServiceName))
            {
                var ex = new ArgumentNullException(nameof(ServiceName));
                // The caller receives the exception GenerateException produces, built from the
                // ArgumentNullException's message and the exception itself.
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }
            this.ServiceName = inServiceName;

        }
        #endregion Constructors
    }
}
