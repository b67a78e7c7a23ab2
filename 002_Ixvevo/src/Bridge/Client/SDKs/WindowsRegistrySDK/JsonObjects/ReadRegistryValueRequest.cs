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
    /// The "ReadRegistryValue" request object.
    /// JSON: { "type":"ReadRegistryValue", "keyPath":"HKEY_LOCAL_MACHINE\\SOFTWARE\\HP\\PrintScanDoctor\\CapabilityManager\\results","regKeyValueName":"{005f4300-0827-4919-ad8b-b12ec28814be}","expandString":false}
    /// </summary>
    public sealed class ReadRegistryValueRequest
    {
        #region public properties
        /// <summary>
        /// Gets the registry key path as a string.
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.KeyPathJsonName)]
        public string KeyPath { get; set; }

        /// <summary>
        /// Gets the registry key value name as a string. 
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.RegKeyValueNameJsonName)]
        public string KeyValueName { get; set; }

        /// <summary>
        /// Expand registry strings enabled option.
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.ExpandStringJsonName)]
        public bool ExpandString { get; set; }
        #endregion public properties

        #region Constructors

        /// <summary>
        /// Initis ReadRegistryValue request.
        /// </summary>
        /// <param name="inKeyPath">Key Path of the wanted registry key value name as a string</param>
        /// <param name="inKeyValueName">Registry key value name to read from the registry key as a string</param>
        /// <param name="inExpandString">Expand registry strings option</param>
        public ReadRegistryValueRequest(string inKeyPath, string inKeyValueName, bool inExpandString = false)
        {
            // The method name is recorded for generated exceptions.
            const string methodName = nameof(ReadRegistryValueRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsRegistryServiceErrors.ErrorMessages);

            // The path is validated first, so with both empty the KeyPath error wins.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                var ex = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            this.KeyPath = inKeyPath;

            // A value name is required. The helper also uses it as the lookup key in the response.
            if (string.IsNullOrEmpty(inKeyValueName))
            {
                var ex = new ArgumentNullException(nameof(KeyValueName));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            this.KeyValueName = inKeyValueName;
            // The flag always serializes, with false when the caller omits it.
            this.ExpandString = inExpandString;

        }
        #endregion Constructors
    }
}
