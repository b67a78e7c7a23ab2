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
    /// The "ReadRegistrySubKeys" request object.
    /// JSON: { "type":"ReadRegistrySubKeys","keyPath":"HKEY_LOCAL_MACHINE\\SOFTWARE\\HP\\PrintScanDoctor\\CapabilityManager\\results"}
    /// </summary>
    public sealed class ReadRegistrySubKeysRequest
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
        /// Initis ReadRegistrySubKeys request.
        /// </summary>
        /// <param name="inKeyPath">Key Path of the wanted registry key subkey as a string</param>
        public ReadRegistrySubKeysRequest(string inKeyPath)
        {
            const string methodName = nameof(ReadRegistrySubKeysRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsRegistryServiceErrors.ErrorMessages);

            // Null or empty paths throw before the request reaches the helper.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                var ex = new ArgumentNullException(nameof(KeyPath));
                // The exception carries KeyPath as the parameter name, wrapped by the error
                // helper.
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            this.KeyPath = inKeyPath;

        }
        #endregion Constructors
    }
}
