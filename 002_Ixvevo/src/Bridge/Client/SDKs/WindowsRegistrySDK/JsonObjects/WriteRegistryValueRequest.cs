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
    /// The "WriteRegistryValue" request object.
    /// JSON: { "type":"WriteRegistryValue", "keyPath":"HKEY_LOCAL_MACHINE\\SOFTWARE\\HP\\PrintScanDoctor\\CapabilityManager\\HPBridge.UI","regKeyValueName":"LastRun","requestedDataType":{"RegistryValueDataTypes":"REG_SZ"},"writeDataValue":"2015-02-12T17:14:18Z"}
    /// </summary>
    public sealed class WriteRegistryValueRequest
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
        /// Gets the requested registry key value data type to be written to the registry. 
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.RequestedDataTypeJsonName)]
        private RegistryValueDataTypes RequestedDataType;

        /// <summary>
        /// Gets the registry key value data value to be written to the registry. 
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.WriteDataValueJsonName)]
        public object WriteDataValue { get; set; }
        #endregion public properties

        #region Constructors

        /// <summary>
        /// Initis WriteRegistryValue request.
        /// </summary>
        /// <param name="inKeyPath">Key Path of the wanted registry key value name as a string</param>
        /// <param name="inKeyValueName">Registry key value name to read from the registry key as a string</param>
        /// <param name="inRequestedDataType">The registry data type of the key value</param>
        /// <param name="inWriteDataValue">The data that you want to write to the registry key value</param>
        public WriteRegistryValueRequest(string inKeyPath, string inKeyValueName, RegistryValueDataTypes inRequestedDataType, object inWriteDataValue)
        {
            // The method name used in all three validation errors below.
            const string methodName = nameof(WriteRegistryValueRequest);
            var utilHelper = new UtilHelper(SystemInformationEventSource.Log as IHsaEventSource, WindowsRegistryServiceErrors.ErrorMessages);

            // Checks run in order: path, value name, then data. The first failure is the one
            // reported.
            if (string.IsNullOrEmpty(inKeyPath))
            {
                var ex = new ArgumentNullException(nameof(KeyPath));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            this.KeyPath = inKeyPath;

            if (string.IsNullOrEmpty(inKeyValueName))
            {
                var ex = new ArgumentNullException(nameof(KeyValueName));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            this.KeyValueName = inKeyValueName;
            // The data type is a private field. It is serialized only because JsonProperty is
            // present, and it has no validation here.
            this.RequestedDataType = inRequestedDataType;

            // Null data is refused. Other objects, including empty strings or zero, are accepted
            // and sent as given.
            if (inWriteDataValue == null)
            {
                var ex = new ArgumentNullException(nameof(WriteDataValue));
                throw utilHelper.GenerateException(methodName, ex.Message, ex as Exception);
            }

            // The object is serialized as-is. Its JSON shape must suit the requested data type for
            // the service.
            this.WriteDataValue = inWriteDataValue;
        }
        #endregion Constructors
    }
}
