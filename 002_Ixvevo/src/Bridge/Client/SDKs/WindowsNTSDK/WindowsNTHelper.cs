/*
 * Static async entry points that ask a remote service named "WindowsNTService" to start, stop,
 * query or reconfigure a Windows service. Each method builds a request object, which validates the
 * name and may throw before any RPC. It serializes that object with Json.NET and passes the JSON,
 * plus a per-operation unsigned code, to RpcClientUtil.RunCustomCapabilityCommandAsync. All
 * methods share one RpcClient, logger and UtilHelper created at type initialization. No call order
 * is required between methods.
 */
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.JsonObjects;
using System;

namespace Ixvevo.Bridge.Client.SDKs.WindowsNTSDK
{
    public class WindowsNTHelper
    {
        #region constants

        // WindowsNTService Service name
        private const string NTServiceName = "WindowsNTService";

        // RPC Client endpoint name
        private const string RpcClientEndPointName = "HPPrintScanDoctorSvcRpcEndpoint";

        #endregion constants

        #region variables
        /// <summary>
        /// Created once when the type is first used and shared by every call; all methods here talk
        /// through this single endpoint.
        /// </summary>
        static RpcClient client = RpcClient.GetClientForEndpoint(RpcClientEndPointName);
        static RpcErrorHelper errorHelper = new RpcErrorHelper(WindowsNTServiceErrors.ErrorMessages);
        private static DiagnosticsEventSource logger = DiagnosticsEventSource.Log;
        /// <summary>
        /// Uses the diagnostics logger, while the request constructors build their own helper on
        /// SystemInformationEventSource.
        /// </summary>
        private static UtilHelper utilHelper = new UtilHelper(logger as IHsaEventSource, WindowsNTServiceErrors.ErrorMessages);
        #endregion variables

        #region public methods

        /// <summary>
        /// Start windows service
        /// </summary>
        /// <param name="serviceName">service name</param>
        /// <returns>True if the service was started</returns>
        public async static Task<bool> StartNTServiceAsync(string serviceName)
        {
            // Constructing the request is the only input check; a null or empty name throws here
            // and no RPC is made.
            var startNTServiceRequest = new StartServiceRequest(serviceName);
            string startNTServiceRequestJson = JsonConvert.SerializeObject(startNTServiceRequest);
            // The trailing code is passed with the JSON; each method here uses a different value
            // (2, 4, 8, 16, 32), so a request shape must stay paired with its code.
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, NTServiceName,
            startNTServiceRequestJson, 2u);

        }

        /// <summary>
        /// Stop windows service
        /// </summary>
        /// <param name="serviceName">service name</param>
        /// <returns>True if the service was stopped</returns>
        public async static Task<bool> StopNTServiceAsync(string serviceName)
        {
            var stopNTServiceRequest = new StopServiceRequest(serviceName);
            string stopNTServiceRequestJson = JsonConvert.SerializeObject(stopNTServiceRequest);
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, NTServiceName,
            stopNTServiceRequestJson, 4u);

        }

        /// <summary>
        /// Get the NT Service Status
        /// </summary>
        /// <param name="serviceName">service name</param>
        /// <returns>The service status</returns>
        public async static Task<ulong> GetNTServiceStatusAsync(string serviceName)
        {
            var serviceStatusRequest = new ServiceStatusRequest(serviceName);
            string serviceStatusRequestJson = JsonConvert.SerializeObject(serviceStatusRequest);
            // Status and startup type come back as a raw ulong and are returned unconverted;
            // interpreting the number is left to the caller.
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<ulong>(client, utilHelper, logger, NTServiceName,
            serviceStatusRequestJson, 8u);

        }

        /// <summary>
        /// Get the NT Service Startup Type
        /// </summary>
        /// <param name="serviceName">service name</param>
        public async static Task<ulong> GetNTServiceStartupTypeAsync(string serviceName)
        {
            var getServiceStartupTypeRequest = new GetServiceStartupTypeRequest(serviceName);
            string getServiceStartupTypeRequestJson = JsonConvert.SerializeObject(getServiceStartupTypeRequest);
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<ulong>(client, utilHelper, logger, NTServiceName,
            getServiceStartupTypeRequestJson, 16u);
        }

        /// <summary>
        /// Set the NT Service Startup Type
        /// </summary>
        /// <param name="serviceName">Service Name</param>
        /// <param name="serviceStartupType">Service Startup Type</param>
        public async static Task<bool> SetNTServiceStartupTypeAsync(string serviceName, ulong serviceStartupType)
        {
            // The startup type is forwarded without range checking; only the name is validated.
            var setServiceStartupTypeRequest = new SetServiceStartupTypeRequest(serviceName, serviceStartupType);
            string setServiceStartupTypeRequestJson = JsonConvert.SerializeObject(setServiceStartupTypeRequest);
            // Uses code 32 and returns the bool result from the utility call.
            return await RpcClientUtil.RunCustomCapabilityCommandAsync<bool>(client, utilHelper, logger, NTServiceName,
            setServiceStartupTypeRequestJson, 32u);
        }
        #endregion public methods
    }
}
