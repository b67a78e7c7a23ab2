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
    /// The "DeleteRegistryKey" request object.
    /// JSON: { "type":"DeleteRegistryKey", "keyPath":"HKEY_LOCAL_MACHINE\\SOFTWARE\\HP\\PrintScanDoctor"}
    /// </summary>
    public sealed class DeleteRegistryKeyRequest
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
        /// Initis DeleteRegistryKey request.
        /// </summary>
        /// <param name="inKeyPath">A registry key path that you want to delete as a string</param>
        public DeleteRegistryKeyRequest(string inKeyPath)
        {
            // The key path is the only field, so an empty path is the only rejected input.
            const string methodName = nameof(DeleteRegistryKeyRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsRegistryServiceErrors.ErrorMessages);

            // Null and empty paths are refused before serialization. Whitespace is left for the
            // service to judge.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                var ex = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            this.KeyPath = inKeyPath;
        }
        #endregion Constructors
    }
}
