using Ixvevo.Bridge.Client.Error;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums;
using Ixvevo.Bridge.Client.Utils;
using Ixvevo.Bridge.Logging;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK
{
    /// <summary>
    /// Static facade over the Print Scan Doctor capability of the elevated service, on the same
    /// endpoint as the NT and registry helpers. Each method sends one command code with a JSON
    /// request and converts the reply to the type its callers await.
    /// </summary>
    public static class PsdrHelper
    {
        #region constants

        // Print Scan Doctor capability name
        private const string PsdrServiceName = "PsdrService";

        // RPC Client endpoint name
        private const string RpcClientEndPointName = "HPPrintScanDoctorSvcRpcEndpoint";

        #endregion constants

        #region variables
        static RpcClient client = RpcClient.GetClientForEndpoint(RpcClientEndPointName);
        private static DiagnosticsEventSource logger = DiagnosticsEventSource.Log;
        private static UtilHelper utilHelper = new UtilHelper(logger, PsdrServiceErrors.ErrorMessages);
        #endregion variables

        #region public methods

        /// <summary>
        /// Applies a print command (clear the jobs, set online, resume) to the print queue.
        /// </summary>
        /// <param name="printerName">print queue name</param>
        /// <param name="command">print command</param>
        public async static Task<bool> SetPrinterInfoAsync(string printerName, PrintCommands command)
        {
            return await SendAsync<bool>(new JObject { ["printerName"] = printerName, ["command"] = (int)command }, 1u);
        }

        /// <summary>
        /// True when the queue's first job is in error and has waited past the service's limit.
        /// </summary>
        /// <param name="printerName">print queue name</param>
        public async static Task<bool> CheckAgeOfFirstPrintJobInErrorStateAsync(string printerName)
        {
            return await SendAsync<bool>(new JObject { ["printerName"] = printerName }, 2u);
        }

        /// <summary>
        /// Creates a Standard TCP/IP port for the address.
        /// </summary>
        /// <param name="portName">port name</param>
        /// <param name="ipAddress">IP address</param>
        public async static Task<bool> CreateTcpIpPortAsync(string portName, string ipAddress)
        {
            return await SendAsync<bool>(new JObject { ["portName"] = portName, ["ipAddress"] = ipAddress }, 3u);
        }

        /// <summary>
        /// The queue's name, port, driver, job count, status and attribute bits, roam flags and diagnose info.
        /// </summary>
        /// <param name="printerName">print queue name</param>
        public async static Task<JObject> GetPrinterInfoAsync(string printerName)
        {
            return await SendAsync<JObject>(new JObject { ["printerName"] = printerName }, 4u);
        }

        /// <summary>
        /// Moves the print queue to the port.
        /// </summary>
        /// <param name="printerName">print queue name</param>
        /// <param name="portName">port name</param>
        public async static Task<bool> SetPrinterPortAsync(string printerName, string portName)
        {
            return await SendAsync<bool>(new JObject { ["printerName"] = printerName, ["portName"] = portName }, 5u);
        }

        /// <summary>
        /// Stores the diagnose-and-fix run count info (count#dd/MM/yyyy) with the queue.
        /// </summary>
        /// <param name="printerName">print queue name</param>
        /// <param name="diagonoseAndFixRunCountInfo">run count info</param>
        public async static Task<bool> SetPrinterDiagonoseAndFixRunCountInfoAsync(string printerName, string diagonoseAndFixRunCountInfo)
        {
            return await SendAsync<bool>(new JObject { ["printerName"] = printerName, ["diagonoseAndFixRunCountInfo"] = diagonoseAndFixRunCountInfo }, 6u);
        }

        /// <summary>
        /// Stores the diagnose-and-fix success info (count#dd/MM/yyyy) with the queue.
        /// </summary>
        /// <param name="printerName">print queue name</param>
        /// <param name="diagonoseAndFixSuccessInfo">success info</param>
        public async static Task<bool> SetPrinterDiagonoseAndFixSuccessInfoAsync(string printerName, string diagonoseAndFixSuccessInfo)
        {
            return await SendAsync<bool>(new JObject { ["printerName"] = printerName, ["diagonoseAndFixSuccessInfo"] = diagonoseAndFixSuccessInfo }, 7u);
        }

        /// <summary>
        /// Every printer port as {portName, portDescription}.
        /// </summary>
        public async static Task<JArray> GetPrinterPortsListAsync()
        {
            return await SendAsync<JArray>(new JObject {  }, 8u);
        }

        /// <summary>
        /// Creates a print queue on the port with the driver.
        /// </summary>
        /// <param name="printerName">print queue name</param>
        /// <param name="portName">port name</param>
        /// <param name="driverName">driver name</param>
        public async static Task<bool> AddPrinterAsync(string printerName, string portName, string driverName)
        {
            return await SendAsync<bool>(new JObject { ["printerName"] = printerName, ["portName"] = portName, ["driverName"] = driverName }, 9u);
        }

        /// <summary>
        /// Creates a local port.
        /// </summary>
        /// <param name="portName">port name</param>
        public async static Task<bool> AddLocalPortAsync(string portName)
        {
            return await SendAsync<bool>(new JObject { ["portName"] = portName }, 10u);
        }

        /// <summary>
        /// Makes the print queue the default.
        /// </summary>
        /// <param name="printerName">print queue name</param>
        public async static Task<bool> SetDefaultPrinterAsync(string printerName)
        {
            return await SendAsync<bool>(new JObject { ["printerName"] = printerName }, 11u);
        }

        /// <summary>
        /// Runs the named service function with its JSON parameters and returns its result as text.
        /// </summary>
        /// <param name="functionName">service function name</param>
        /// <param name="parameters">the function's JSON parameters</param>
        public async static Task<string> ExecuteRunCommandFunctionAsync(string functionName, string parameters)
        {
            return await SendAsync<string>(new JObject { ["functionName"] = functionName, ["parameters"] = parameters }, 12u);
        }

        /// <summary>
        /// Deletes the print queue.
        /// </summary>
        /// <param name="printerName">print queue name</param>
        public async static Task<bool> DeletePrinterAsync(string printerName)
        {
            return await SendAsync<bool>(new JObject { ["printerName"] = printerName }, 13u);
        }

        /// <summary>
        /// Removes the printer driver.
        /// </summary>
        /// <param name="driverName">driver name</param>
        public async static Task<bool> RemovePrinterDriverPackageAsync(string driverName)
        {
            return await SendAsync<bool>(new JObject { ["driverName"] = driverName }, 14u);
        }

        /// <summary>
        /// Deletes the driver package from the driver store.
        /// </summary>
        /// <param name="driverInfPath">inf path of the package in the driver store</param>
        public async static Task<bool> DeletePrinterDriverPackageAsync(string driverInfPath)
        {
            return await SendAsync<bool>(new JObject { ["driverInfPath"] = driverInfPath }, 15u);
        }

        /// <summary>
        /// Installs the device metadata package of the universal driver.
        /// </summary>
        /// <param name="metadataSourcePath">path of the metadata package</param>
        public async static Task<bool> InstallDXPForSmartDriverAsync(string metadataSourcePath)
        {
            return await SendAsync<bool>(new JObject { ["metadataSourcePath"] = metadataSourcePath }, 16u);
        }

        /// <summary>
        /// The queue's driver version and inf path.
        /// </summary>
        /// <param name="printerName">print queue name</param>
        public async static Task<JObject> GetPrinterDriverInfoAsync(string printerName)
        {
            return await SendAsync<JObject>(new JObject { ["printerName"] = printerName }, 17u);
        }

        /// <summary>
        /// Adds the IPv6 route the netsh command names.
        /// </summary>
        /// <param name="netshCommand">netsh command naming the route</param>
        public async static Task<bool> AddIPV6DetailsToRoutingTableAsync(string netshCommand)
        {
            return await SendAsync<bool>(new JObject { ["netshCommand"] = netshCommand }, 18u);
        }

        /// <summary>
        /// True when the route the netsh command names is already there.
        /// </summary>
        /// <param name="netshCommand">netsh command naming the route</param>
        public async static Task<bool> IsIPV6AlreadyExistinginRoutingTable(string netshCommand)
        {
            return await SendAsync<bool>(new JObject { ["netshCommand"] = netshCommand }, 19u);
        }

        /// <summary>
        /// Sends the firmware file to the printer on the port; 0 on success.
        /// </summary>
        /// <param name="portName">port name</param>
        /// <param name="fwUpdateFile">firmware file path</param>
        public async static Task<int> PushPrinterFirmwareUpdate(string portName, string fwUpdateFile)
        {
            return await SendAsync<int>(new JObject { ["portName"] = portName, ["fwUpdateFile"] = fwUpdateFile }, 20u);
        }

        /// <summary>
        /// Downloads the file to the location.
        /// </summary>
        /// <param name="ftpUrl">address of the file</param>
        /// <param name="saveFileLocation">path to save it to</param>
        public async static Task<bool> FtpDownloadFileAsync(string ftpUrl, string saveFileLocation)
        {
            return await SendAsync<bool>(new JObject { ["ftpUrl"] = ftpUrl, ["saveFileLocation"] = saveFileLocation }, 21u);
        }

        /// <summary>
        /// Updates the device's driver to the best matching one.
        /// </summary>
        /// <param name="deviceHWId">hardware id</param>
        /// <param name="deviceInstanceId">device instance id</param>
        public async static Task<bool> TriggerDriverUpdate(string deviceHWId, string deviceInstanceId)
        {
            return await SendAsync<bool>(new JObject { ["deviceHWId"] = deviceHWId, ["deviceInstanceId"] = deviceInstanceId }, 22u);
        }

        /// <summary>
        /// Installs the network printer found with the UUID; returns the new queue's name.
        /// </summary>
        /// <param name="ipAddress">IP address</param>
        /// <param name="uuid">the printer's UUID</param>
        /// <param name="discoveryTimeout">discovery timeout in milliseconds</param>
        public async static Task<string> InstallPrinterAsync(string ipAddress, string uuid, uint discoveryTimeout)
        {
            return await SendAsync<string>(new JObject { ["ipAddress"] = ipAddress, ["uuid"] = uuid, ["discoveryTimeout"] = discoveryTimeout }, 23u);
        }

        /// <summary>
        /// The network printer with the serial number: UUId, printerName, modelNumber, SerialNumber, ipAddress.
        /// </summary>
        /// <param name="serialNumber">serial number</param>
        /// <param name="discoveryTimeout">discovery timeout in milliseconds</param>
        public async static Task<JObject> GetPrinterDetailsAsync(string serialNumber, uint discoveryTimeout)
        {
            return await SendAsync<JObject>(new JObject { ["serialNumber"] = serialNumber, ["discoveryTimeout"] = discoveryTimeout }, 24u);
        }

        /// <summary>
        /// Creates or updates the scheduled task the JSON describes.
        /// </summary>
        /// <param name="taskInfo">task JSON naming taskUri</param>
        public async static Task<bool> CreateOrUpdateTaskAsync(string taskInfo)
        {
            return await SendAsync<bool>(JObject.Parse(taskInfo), 25u);
        }

        /// <summary>
        /// Unregisters the scheduled task the JSON names.
        /// </summary>
        /// <param name="taskInfo">task JSON naming taskUri</param>
        public async static Task<bool> UnRegisterScheduledTaskAsync(string taskInfo)
        {
            return await SendAsync<bool>(JObject.Parse(taskInfo), 26u);
        }

        /// <summary>
        /// Deletes the task folder and its tasks.
        /// </summary>
        /// <param name="taskFolderHierarchy">task folder path</param>
        public async static Task<bool> DeleteTaskFolderAsync(string taskFolderHierarchy)
        {
            return await SendAsync<bool>(new JObject { ["taskFolderHierarchy"] = taskFolderHierarchy }, 27u);
        }

        /// <summary>
        /// The task's LastRunTime and TaskRegisteredTime.
        /// </summary>
        /// <param name="taskInfo">task JSON naming taskUri</param>
        public async static Task<JObject> GetTaskProperties(string taskInfo)
        {
            return await SendAsync<JObject>(JObject.Parse(taskInfo), 28u);
        }

        /// <summary>
        /// True when the app family is installed.
        /// </summary>
        /// <param name="appFamilyName">app family name</param>
        /// <param name="appInfo">JSON with the appFamilyName</param>
        public async static Task<bool> IsAppInstalled(string appFamilyName, string appInfo)
        {
            return await SendAsync<bool>(JObject.Parse(appInfo), 29u);
        }

        /// <summary>
        /// Uninstalls the service and its monitor tasks.
        /// </summary>
        public async static Task<bool> UnInstallNTServiceAndMonitor()
        {
            return await SendAsync<bool>(new JObject {  }, 30u);
        }

        /// <summary>
        /// The property of the first object the WMI query returns.
        /// </summary>
        /// <param name="propertyValue">WMI property name</param>
        /// <param name="wmiQuery">WMI query</param>
        public async static Task<string> GetWMIPropertyValue(string propertyValue, string wmiQuery)
        {
            return await SendAsync<string>(new JObject { ["propertyValue"] = propertyValue, ["wmiQuery"] = wmiQuery }, 31u);
        }

        /// <summary>
        /// Stages the driver package and adds the driver.
        /// </summary>
        /// <param name="sourceInfFileName">inf file of the package</param>
        /// <param name="driverName">driver name</param>
        /// <param name="osArchitecture">OS architecture</param>
        public async static Task<bool> AddPrinterDriverPackageAsync(string sourceInfFileName, string driverName, string osArchitecture)
        {
            return await SendAsync<bool>(new JObject { ["sourceInfFileName"] = sourceInfFileName, ["driverName"] = driverName, ["osArchitecture"] = osArchitecture }, 32u);
        }

        #endregion public methods

        #region private methods

        private static Task<T> SendAsync<T>(JObject request, uint commandCode)
        {
            return RpcClientUtil.RunCustomCapabilityCommandAsync<T>(client, utilHelper, logger, PsdrServiceName,
                request.ToString(Newtonsoft.Json.Formatting.None), commandCode);
        }

        #endregion private methods
    }
}
