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
    /// The "WriteRegistryKey" request object
    /// JSON: { "type":"WriteRegistryKey", "keyPath":"HKEY_LOCAL_MACHINE\\SOFTWARE\\HP\\PrintScanDoctor"}
    /// </summary>
    public sealed class WriteRegistryKeyRequest
    {
        #region public properties
        /// <summary>
        /// Gets the registry key path as a string.
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.KeyPathJsonName)]
        public string KeyPath { get; set; }
        #endregion public properties
        #region Constructors

        /// <summary>
        /// Initis WriteRegistryKey request.
        /// </summary>
        /// <param name="inKeyPath">A registry key path that you want to write as a string</param>
        public WriteRegistryKeyRequest(string inKeyPath)
        {
            // The method name used in generated exceptions.
            const string methodName = nameof(WriteRegistryKeyRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsRegistryServiceErrors.ErrorMessages);

            // Null or empty paths are refused. Whitespace-only strings pass to the service.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                var ex = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            // Only the key path is sent. No values are created with the key.
            this.KeyPath = inKeyPath;
        }
        #endregion Constructors
    }
}
