using Ixvevo.Bridge.Client.SDKs.DeviceSDK.Enums;
using Ixvevo.Bridge.Client.SDKs.DeviceSDK.JsonObjects;
using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.Tracing;
using System.Threading.Tasks;

namespace Ixvevo.Bridge.Client.SDKs.DeviceSDK
{
	/// <summary>
	/// Helper class to provide services to disable, enable device using bcd editor or Device Manager.
	/// </summary>
    public static class DeviceHelper
    {
        /// <summary>
        /// Capability name sent with every command; all three device calls share it, so the service
        /// must expose this one capability for disable, enable and status alike.
        /// </summary>
        private const string DeviceServiceName = "DeviceService";

        static RpcClient client;
        private static RpcErrorHelper errorHelper;
        private static DiagnosticsEventSource logger;
        private static UtilHelper utilHelper;

        private const string RpcClientEndPointName = "HPPrintScanDoctorSvcRpcEndpoint";

        private const int NotFilterBiosEvent = 0;

        /// <summary>
        /// Runs once before first use; the client, logger and error helper are shared by all calls,
        /// so every request goes to the same endpoint.
        /// </summary>
        static DeviceHelper()
        {
            errorHelper = new RpcErrorHelper(DeviceServiceErrors.ErrorMessages);
            logger = DiagnosticsEventSource.Log;
            utilHelper = new UtilHelper(logger, DeviceServiceErrors.ErrorMessages);

            client = RpcClient.GetClientForEndpoint(RpcClientEndPointName);
        }

        /// <summary>
        /// Service to disable device using bcd edit
        /// </summary>
        /// <param name="deviceId">Device Id string or null</param>
        /// <param name="deviceClass">Device Class string or null</param>
        /// <returns>JObject containing the device status</returns>
        public static async Task<JObject> DisableAsync(string deviceId, string deviceClass = null)
        {
            // Throws before any RPC is made if both deviceId and deviceClass are null or empty,
            // since the request object rejects that case.
            string json = JsonConvert.SerializeObject(new CommandParamsRequest(deviceId, deviceClass));
            // The final argument picks the command: 2 disables, 4 enables and 8 reports status.
            // Changing it changes which action the service performs.
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<JObject>(client, utilHelper, logger, DeviceServiceName,
                json, 2u);
        }

        /// <summary>
        /// Service to enable device using bcd edit
        /// </summary>
        /// <param name="deviceId">Device Id string or null</param>
        /// <param name="deviceClass">Device Class string or null</param>
        /// <returns>JObject containing the device status</returns>
        public static async Task<JObject> EnableAsync(string deviceId, string deviceClass = null)
        {
            string json = JsonConvert.SerializeObject(new CommandParamsRequest(deviceId, deviceClass));
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<JObject>(client, utilHelper, logger, DeviceServiceName,
                json, 4u);
        }

		/// <summary>
		/// Service to get status of disable device using either bcd edit or Device Manager
		/// </summary>
		/// <param name="deviceId">Device Id string or null</param>
		/// <param name="deviceClass">Device Class string or null</param>
		/// <returns>JObject containing the device status</returns>
		public static async Task<JObject> GetStatusAsync(string deviceId, string deviceClass = null)
		{
			// Status uses the same request shape as disable and enable, so the same
			// missing-parameter rule applies here too.
			string json = JsonConvert.SerializeObject(new CommandParamsRequest(deviceId, deviceClass));
			return await RpcClientUtil.RunCustomCapabilityCommandAsync<JObject>(client, utilHelper, logger, DeviceServiceName, 
                json, 8u);
		}
	}
}
