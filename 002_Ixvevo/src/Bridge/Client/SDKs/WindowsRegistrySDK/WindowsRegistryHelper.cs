using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.JsonObjects;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums;
using Ixvevo.Bridge.Client.Utils;
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK
{
    /// <summary>
    /// Static client-side facade over the registry capability of the background service. Each
    /// method builds a request object, serializes it with Newtonsoft.Json and sends it with a
    /// numeric command code.
    /// </summary>
    public class WindowsRegistryHelper
    {
        #region constants

        // WindowsRegistryService Service name
        private const string WindowsRegistryServiceName = "WindowsRegistryService";

        // RPC Client endpoint name
        private const string RpcClientEndPointName = "HPPrintScanDoctorSvcRpcEndpoint";

        #endregion constants

        #region variables

        /// <summary>
        /// One client per process for the shared endpoint, created when the type is first used. The
        /// NT helper names the same endpoint string.
        /// </summary>
        static RpcClient client = RpcClient.GetClientForEndpoint(RpcClientEndPointName);
        static DiagnosticsEventSource logger = DiagnosticsEventSource.Log;
        /// <summary>
        /// Error helper built on the registry error table, so generated exceptions use the registry
        /// messages.
        /// </summary>
        private static UtilHelper utilHelper = new UtilHelper(logger as IHsaEventSource, WindowsRegistryServiceErrors.ErrorMessages);

        #endregion variables

        #region public methods

        /// <summary>
        /// Get RPC Server Information 
        /// </summary>
        public static ServerInfo ServerInfo
        {
            // Reads the server info from the shared static client, so it reflects that one
            // endpoint.
            get
            {
                return client.RpcServerInfo;
            }
        }

        /// <summary>
        /// The service will check if the specified key path exists on the machine.
        /// </summary>
        /// <param name="keyPath">Key Path to Check.</param>
        /// <returns>True if Key Path exists on the machine</returns>
        /// <exception cref="SecurityException"> Does not have security permission to perform the requested action.</exception>
        public async static Task<bool> CheckKeyPathExistsAsync(string keyPath)
        {
            // The constructor throws on a null or empty path before anything is serialized or
            // sent.
            var checkKeyPathExistsRequest = new CheckKeyPathExistsRequest(keyPath);
            string checkKeyPathExistsRequestJson = JsonConvert.SerializeObject(checkKeyPathExistsRequest);
            // Command code 0 selects the key-exists check. The codes used here are 0, 2, 4, 8, 16,
            // 32 and 64, plus 128 for sub keys. A code must match the operation the service
            // expects.
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, WindowsRegistryServiceName,
            checkKeyPathExistsRequestJson, 0u);

        }

        /// <summary>
        /// The service will write the specified key path on the machine.
        /// </summary>
        /// <param name="keyPath">Key Path to Write.</param>
        /// <returns>True if Key Path written on the machine with no exceptions</returns>
        /// <exception cref="SecurityException"> Does not have security permission to perform the requested action.</exception>
        public async static Task<bool> WriteRegistryKeyAsync(string keyPath)
        {
            var writeRegistryKeyRequest = new WriteRegistryKeyRequest(keyPath);
            string writeRegistryKeyRequestJson = JsonConvert.SerializeObject(writeRegistryKeyRequest);
            // Code 2 is write key. The same number is the start command on the NT service, because
            // codes are scoped per service name.
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, WindowsRegistryServiceName,
            writeRegistryKeyRequestJson, 2u);

        }

        /// <summary>
        /// The service will read the key value of the specified key path on the machine.
        /// </summary>
        /// <param name="keyPath">Key Path of the wanted registry key value name.</param>
        /// <param name="keyValueName">Registry key value name to read from the registry key.</param>
        /// <param name="expandString">Expand registry strings option.</param>
        /// <returns>Returns the requested value.</returns>
        /// <exception cref="SecurityException"> Does not have security permission to perform the requested action.</exception>
        public async static Task<RegistryValueResult> ReadRegistryValueAsync(string keyPath, string keyValueName, bool expandString = false)
        {
            const string methodName = nameof(ReadRegistryValueAsync);
            var readRegistryValueRequest = new ReadRegistryValueRequest(keyPath, keyValueName, expandString);
            string readRegistryValueRequestJson = JsonConvert.SerializeObject(readRegistryValueRequest);
            // The response is an object keyed by value name, so the entry is looked up under the
            // requested keyValueName.
            JToken readRegistryValueResponse = await RpcClientUtil.RunCustomCapabilityCommandAsync<JToken>(client, utilHelper, logger, WindowsRegistryServiceName,
                readRegistryValueRequestJson, 4u);
            try
            {
                // If the response lacks that name, the indexer yields null and the null
                // dereference is caught below. It is rethrown as a generated exception.
                return readRegistryValueResponse[keyValueName].ToObject<RegistryValueResult>();
            }
            catch (Exception e)
            {
                // Conversion failures are wrapped with the method name, so callers see the
                // helper's exception type rather than a raw JSON error.
                throw utilHelper.GenerateException(methodName, e.Message, e);
            }
        }

        /// <summary>
        /// The service will read the key values and any expanded registry string values of the specified key path.
        /// </summary>
        /// <param name="keyPath">Key Path of the wanted registry key value name.</param>
        /// <param name="expandString">Expand registry strings option.</param>
        /// <returns>Returns the requested values.</returns>
        /// <exception cref="SecurityException"> Does not have security permission to perform the requested action.</exception>
        public async static Task<Dictionary<string, RegistryValueResult>> ReadRegistryValuesAsync(string keyPath, bool expandString = false)
        {
            const string methodName = nameof(ReadRegistryValuesAsync);
            var readRegistryValuesRequest = new ReadRegistryValuesRequest(keyPath, expandString);
            string readRegistryValuesRequestJson = JsonConvert.SerializeObject(readRegistryValuesRequest);
            JObject readRegistryValuesResponse = await RpcClientUtil.RunCustomCapabilityCommandAsync<JObject>(client, utilHelper, logger, WindowsRegistryServiceName,
                readRegistryValuesRequestJson, 8u);
            try
            {
                // Each property of the response becomes one dictionary entry, keyed by value name,
                // with type and data.
                return readRegistryValuesResponse.ToObject<Dictionary<string, RegistryValueResult>>();
            }
            catch (Exception e)
            {
                throw utilHelper.GenerateException(methodName, e.Message, e);
            }
        }

        /// <summary>
        /// The service will delete the registry key on the machine.
        /// </summary>
        /// <param name="keyPath">Key Path of registry key that needs to be deleted.</param>
        /// <returns>True if the registry key was deleted</returns>
        /// <exception cref="SecurityException"> Does not have security permission to perform the requested action.</exception>
        public async static Task<bool> DeleteRegistryKeyAsync(string keyPath)
        {
            var deleteRegistryKeyRequest = new DeleteRegistryKeyRequest(keyPath);
            string deleteRegistryKeyRequestJson = JsonConvert.SerializeObject(deleteRegistryKeyRequest);
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, WindowsRegistryServiceName,
                deleteRegistryKeyRequestJson, 32u);

        }

        /// <summary>
        /// The service will delete the registry key value on the machine.
        /// </summary>
        /// <param name="keyPath">Key Path of the wanted registry key value name that needs to be deleted.</param>
        /// <param name="valueName">Registry key value name to delete from the registry key.</param>
        /// <returns>True if the registry key's value was deleted</returns>
        /// <exception cref="SecurityException"> Does not have security permission to perform the requested action.</exception>
        public async static Task<bool> DeleteRegistryValueAsync(string keyPath, string valueName)
        {
            var deleteRegistryValueRequest = new DeleteRegistryValueRequest(keyPath, valueName);
            string deleteRegistryValueRequestJson = JsonConvert.SerializeObject(deleteRegistryValueRequest);
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, WindowsRegistryServiceName,
                deleteRegistryValueRequestJson, 64u);
        }

        /// <summary>
        /// The service will read the key sub key and any key values of the specified key path on the machine.
        /// </summary>
        /// <param name="keyPath">Key Path of the wanted registry key sub key.</param>
        /// <returns>Returns the requested value.</returns>
        /// <exception cref="SecurityException"> Does not have security permission to perform the requested action.</exception>
        public async static Task<Dictionary<string, object>> ReadRegistrySubKeysAsync(string keyPath)
        {
            const string methodName = nameof(ReadRegistrySubKeysAsync);
            var readRegistrySubKeysRequest = new ReadRegistrySubKeysRequest(keyPath);
            string readRegistrySubKeysRequestJson = JsonConvert.SerializeObject(readRegistrySubKeysRequest);
            JObject readRegistrySubKeysResponse = await RpcClientUtil.RunCustomCapabilityCommandAsync<JObject>(client, utilHelper, logger, WindowsRegistryServiceName,
                readRegistrySubKeysRequestJson, 128u);
            try
            {
                // Round-trips through a JSON string, so nested values come out as Newtonsoft
                // tokens rather than typed results.
                return JsonConvert.DeserializeObject<Dictionary<string, object>>(JsonConvert.SerializeObject(readRegistrySubKeysResponse));
            }
            catch (Exception e)
            {
                throw utilHelper.GenerateException(methodName, e.Message, e);
            }
        }

        /// <summary>
        /// The service will write the registry key value on the machine even if it does not exist.
        /// </summary>
        /// <param name="keyPath">Key Path of the wanted registry key value name.</param>
        /// <param name="keyValueName">Registry key value name to read from the registry key.</param>
        /// <param name="requestedDataType">The registry data type of the key value.</param>
        /// <param name="writeDataValue">The data that you want to write to the registry key value.</param>
        /// <returns>True of successful write</returns>
        /// <exception cref="SecurityException"> Does not have security permission to perform the requested action.</exception>
        public async static Task<bool> WriteRegistryValueAsync(string keyPath, string keyValueName, RegistryValueDataTypes requestedDataType, object writeDataValue)
        {
            // The constructor rejects an empty path, an empty value name or null data before
            // sending.
            var writeRegistryValueRequest = new WriteRegistryValueRequest(keyPath, keyValueName, requestedDataType, writeDataValue);
            string writeRegistryValueRequestJson = JsonConvert.SerializeObject(writeRegistryValueRequest);
            // Code 16 is write value. It is sent after code 8 (read values) in the sequence, but
            // 16 is the number the service maps to writes.
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, WindowsRegistryServiceName,
            writeRegistryValueRequestJson, 16u);

        }

        #endregion public methods

    }
}
