/*
 * Carries a service name and a numeric startup type for
 * WindowsNTHelper.SetNTServiceStartupTypeAsync. Only the name is validated. The startup type is
 * copied through unchecked, and Json.NET writes it as the number under serviceStartupType, next to
 * serviceName.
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
    /// The "SetNTServiceStartupType" request object.
    /// JSON: { "type":"SetNTServiceStartupType", "serviceName":"HpTouchpointAnalyticsService"}
    /// </summary>
    public sealed class SetServiceStartupTypeRequest
    {
        #region public properties

        /// <summary>
        /// Service Name
        /// </summary>
        [JsonProperty(PropertyName = NTSDKConstants.ServiceNameJsonName)]
        public string ServiceName { get; set; }

        /// <summary>
        /// Startup type to be set
        /// </summary>
        [JsonProperty(PropertyName = NTSDKConstants.ServiceStartupTypeJsonName)]
        public ulong ServiceStartupType { get; set; }

        #endregion
        #region Constructors

        /// <summary>
        /// Any ulong is accepted for serviceStartupType, from 0 up to ulong.MaxValue; whether a
        /// value is meaningful is left to the receiving service.
        /// </summary>
        public SetServiceStartupTypeRequest(string inServiceName, ulong serviceStartupType)
        {
            const string methodName = nameof(StartServiceRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsNTServiceErrors.ErrorMessages);

            // The name check comes first, so an empty name throws before the startup type is
            // assigned.
            if (string.IsNullOrEmpty(inServiceName))
            {
                var ex = new ArgumentNullException(nameof(ServiceName));
                // GenerateException turns the ArgumentNullException, whose parameter name is
                // "ServiceName", into the exception thrown to the caller.
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }
            this.ServiceName = inServiceName;
            // Stored as given; e.g. passing 3 serializes as "serviceStartupType":3.
            this.ServiceStartupType = serviceStartupType;
        }
        #endregion Constructors
    }
}
