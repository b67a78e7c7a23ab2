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
    /// The "ReadRegistryValues" request object.
    /// JSON: { "type":"ReadRegistryValues","keyPath":"HKEY_LOCAL_MACHINE\\SOFTWARE\\HP\\PrintScanDoctor\\CapabilityManager"}
    /// </summary>
    public sealed class ReadRegistryValuesRequest
    {
        #region public properties
        /// <summary>
        /// Gets the registry key path as a string.
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.KeyPathJsonName)]
        public string KeyPath { get; set; }

        /// <summary>
        /// Expand registry strings enabled option.
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.ExpandStringJsonName)]
        public bool ExpandString { get; set; }
        #endregion public properties

        #region Constructors

        /// <summary>
        /// Initis ReadRegistryValues request.
        /// </summary>
        /// <param name="inKeyPath">Key Path of the wanted registry key values as a string</param>
        /// <param name="inExpandString">Expand registry strings option</param>
        public ReadRegistryValuesRequest(string inKeyPath, bool inExpandString = false)
        {
            // The method name used in errors is this type's name.
            const string methodName = nameof(ReadRegistryValuesRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsRegistryServiceErrors.ErrorMessages);

            // Only the path is validated. ExpandString is any bool and defaults to false.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                var ex = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            this.KeyPath = inKeyPath;
            // Serialized as "expandString" even when false, so the service always receives the
            // flag.
            this.ExpandString = inExpandString;
        }
        #endregion Constructors
    }
}
