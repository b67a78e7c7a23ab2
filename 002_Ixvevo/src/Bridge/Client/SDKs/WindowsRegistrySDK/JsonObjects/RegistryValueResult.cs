using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using Newtonsoft.Json;

namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.JsonObjects
{
    /// <summary>
    /// The "Registry values" result object returned for an operation.
    /// </summary>
    public sealed class RegistryValueResult
    {
        #region public properties
        /// <summary>
        /// Gets the registry key value data type.
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.DataTypeJsonName)]
        public RegistryValueDataTypes DataType { get; set; }

        /// <summary>
        /// Gets the registry key value data value read from the registry. 
        /// </summary>
        [JsonProperty(PropertyName = RegistrySDKConstants.ValueDataJsonName)]
        public object DataValue { get; set; }
        #endregion public properties
    }
}
