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
    /// The "DeleteRegistryValue" request object
    /// JSON: { "type":"DeleteRegistryValue", "keyPath":"HKEY_LOCAL_MACHINE\\SOFTWARE\\HP\\PrintScanDoctor", "regKeyValueName":"DeleteAll"}
    /// </summary>
    public sealed class DeleteRegistryValueRequest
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
        #endregion public properties

        #region Constructors

        /// <summary>
        /// Initis DeleteRegistryValue request.
        /// </summary>
        /// <param name="inKeyPath">Key Path of the wanted registry key value name that needs to be deleted as a string</param>
        /// <param name="inKeyValueName">Registry key value name to delete from the registry key as a string</param>
        public DeleteRegistryValueRequest(string inKeyPath, string inKeyValueName)
        {
            // Both the path and the value name are required. Each is checked in order, so a bad
            // path is reported first.
            const string methodName = nameof(DeleteRegistryValueRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsRegistryServiceErrors.ErrorMessages);

            // The path is checked before the value name. With both empty, only the KeyPath error
            // is raised.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                var ex = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            this.KeyPath = inKeyPath;

            // An empty value name is refused. This constructor cannot target a key's unnamed
            // default value.
            if (string.IsNullOrEmpty(inKeyValueName))
            {
                var ex = new ArgumentNullException(nameof(KeyValueName));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            this.KeyValueName = inKeyValueName;

        }
        #endregion Constructors
    }
}
