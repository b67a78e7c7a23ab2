/*
 * JSON member names for the registry request and result classes. Keeping them here ties each wire
 * name to one definition.
 */
namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK
{
    public class RegistrySDKConstants
    {
        public const string KeyPathJsonName = "keyPath";
        public const string ExpandStringJsonName = "expandString";
        public const string ResultJsonName = "result";
        public const string RegKeyValueNameJsonName = "regKeyValueName";
        /// <summary>
        /// dataType and valueData are read back into RegistryValueResult rather than sent in
        /// requests.
        /// </summary>
        public const string DataTypeJsonName = "dataType";
        public const string ValueDataJsonName = "valueData";
        public const string RequestedDataTypeJsonName = "requestedDataType";
        public const string WriteDataValueJsonName = "writeDataValue";
    }
}
