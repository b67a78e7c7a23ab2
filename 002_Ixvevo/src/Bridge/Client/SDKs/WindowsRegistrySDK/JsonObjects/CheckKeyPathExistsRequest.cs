using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.Tracing;

namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.JsonObjects
{
    /// <summary>
    /// The "CheckKeyPathExists" request object
    /// JSON: { "type":"CheckKeyPathExists",  "keyPath":"HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Device\\3DP\\DeviceParam\\DEVICE_SERIAL"}
    /// </summary>
    public sealed class CheckKeyPathExistsRequest
    {
        #region public properties
        /// <summary>
        /// Gets the registry key path as a string.
        /// </summary>
        [JsonProperty(PropertyName  = RegistrySDKConstants.KeyPathJsonName)]
        public string KeyPath { get; set; }
        #endregion public properties
        #region Constructors

        /// <summary>
        /// Initis CheckKeyPathExists request.
        /// </summary>
        /// <param name="inKeyPath">A registry key path that you want to check if exists on the machine as a string</param>
        public CheckKeyPathExistsRequest(string inKeyPath)
        {
            // The method name recorded in generated exceptions is this constructor's type name.
            const string methodName = nameof(CheckKeyPathExistsRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsRegistryServiceErrors.ErrorMessages);

            // Rejects both null and "" here. Whitespace-only paths still pass through to the
            // service.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                // An ArgumentNullException is used even for an empty string. It is wrapped so
                // callers get the helper's exception type.
                var ex = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            this.KeyPath = inKeyPath;
        }
        #endregion Constructors
    }
}
