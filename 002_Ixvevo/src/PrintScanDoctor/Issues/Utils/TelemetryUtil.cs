using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Newtonsoft.Json;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Telemetry of the library's calls: fills the telemetry data classes of PrintDocConstants.cs
    /// from what each call gives and, when the user opted in, writes each event through LoggerUtil
    /// with the app instance, the system UUID and the OS name. There is no telemetry address.
    /// </summary>
    internal static class TelemetryUtil
    {
        private static readonly Dictionary<string, int> diagnoseCountByQueue = new Dictionary<string, int>();
        private static int printQueueCount;
        private static int discoveredDevicesCount;
        private static bool lastDiagnoseCompleted;

        /// <summary>The HP Smart app instance the events belong to.</summary>
        internal static string HPSmartAppInstanceId { get; set; }

        internal static void SetPrintQueueCount(int count)
        {
            printQueueCount = count;
        }

        internal static void SetDiscoveredDevicesCount(int count)
        {
            discoveredDevicesCount = count;
        }

        internal static void CollectNTServiceTelemetry(StartPSDrNTServiceResult result, bool userOptIn)
        {
            Send("NTServiceStart", new { result = result.ToString() }, userOptIn);
        }

        internal static void CollectAndSendTelemetryDataForInternetConnectivityCheck(ICCStatusResponse iccResponse, string queueName, string ipAddress)
        {
            Send("InternetConnectivityCheck", new { queueName, ipAddress, iccResponse }, true);
        }

        /// <summary>Whether the last diagnose collected ran to a result.</summary>
        internal static bool IsDiagnoseCompletedForCurrentQueue()
        {
            return lastDiagnoseCompleted;
        }

        /// <summary>
        /// Telemetry goes when the user opted in, the queue's printer is on the caller's list (or
        /// there is no list), and this is every frequency-th diagnose of the queue.
        /// </summary>
        internal static bool IsTelemetrySendingAllowed(PsdrTestResponse response, List<string> telemetryEnabledPrinterList, bool userOptIn, int telemetrySendingFrequency)
        {
            PrintQueue queue = response?.diagnosticsData?.PrintQueueData;
            if (!userOptIn || queue == null)
            {
                return false;
            }
            if (telemetryEnabledPrinterList != null && !telemetryEnabledPrinterList.Any(p => p == queue.ModelName || p == queue.QueueName))
            {
                return false;
            }
            diagnoseCountByQueue.TryGetValue(queue.QueueName ?? "", out int count);
            diagnoseCountByQueue[queue.QueueName ?? ""] = ++count;
            return count % Math.Max(telemetrySendingFrequency, 1) == 0;
        }

        internal static void CollectDiagnoseTelemetry(PsdrTestResponse response, bool userOptIn)
        {
            if (response == null)
            {
                return;
            }
            lastDiagnoseCompleted = response.DiagnoseInfo.Result == DiagnoseResult.NoProblemFound || response.DiagnoseInfo.Result == DiagnoseResult.ProblemFound;
            PrintQueue queue = response.diagnosticsData?.PrintQueueData;
            var diagnoseData = new TelemetryDiagnoseData
            {
                issueId = response.Id.ToString(),
                issueName = response.Id.ToString(),
                issueFound = response.DiagnoseInfo.Result == DiagnoseResult.ProblemFound,
                detectedProblems = string.Join(",", (response.DiagnoseInfo.DetectedProblemList ?? new List<DetectedProblemInfo>()).Select(p => p.ProblemId)),
                diagnoseResult = response.DiagnoseInfo.Result.ToString(),
                fixResult = response.FixInfo.Result.ToString(),
                diagnosticsAPITimeElapsed = response.TimeElapsed ?? "",
                diagnoseApiFailureErrorContext = response.DiagnoseInfo.Message ?? "",
                fixApiFailureErrorContext = response.FixInfo.Message ?? "",
                resolutionDetails = string.Join(",", (response.FixInfo.AttemptedFixActionList ?? new List<FixActionInfo>()).Select(a => a.ActionId + ":" + a.Status)),
            };
            var printQueueData = queue == null ? null : new TelemetryPrintQueueData
            {
                friendlyName = queue.QueueName,
                isDefault = queue.IsDefault.ToString(),
                isShared = queue.IsShared.ToString(),
                type = queue.IsRoamQueue ? "Roam Queue" : "MS Queue",
                dxpModelName = queue.DxpModelName,
                containerId = queue.QueueContainerId,
                instanceId = queue.QueueInstanceId,
                hardwareId = queue.HardwareId,
                driverName = queue.DriverName,
                portName = queue.PortName,
                creationTimePortName = queue.QueueCreationTimePortName,
                portIpAddress = queue.IpAddress,
                printerOfflineFixPortName = queue.PrinterOfflineFixPortName,
                numOfJobStuckInQueue = queue.numJobsStuckInQueue,
                isPrinterPaused = queue.isPrinterPaused,
                printQueueStatus = queue.printQueueStatus,
                printQueueState = queue.printQueueState,
                pingStatus = queue.pingStatus,
            };
            Send("Diagnose", new { printQueueCount, discoveredDevicesCount, diagnoseData, printQueueData, printSubSystem = response.diagnosticsData?.PrintSubSystem }, userOptIn);
        }

        internal static void CollectDiagnoseTelemetry(IList<PsdrTestResponse> responses, bool userOptIn)
        {
            foreach (PsdrTestResponse response in responses ?? new List<PsdrTestResponse>())
            {
                CollectDiagnoseTelemetry(response, userOptIn);
            }
        }

        /// <summary>Fills the install's driver data from the request and the queue it made.</summary>
        internal static void UpdateTelemetryDataForInstallation(PsdrInstallRequest request, PsdrInstallPrinterResponse response)
        {
            TelemetryDriverData driverData = response.TelemetryDriverData;
            driverData.ipAddress = request.IpAddress;
            driverData.uuid = request.UUId;
            driverData.installDriverAPIResultCode = response.Result.ToString();
            driverData.networkCategory = response.NetworkCategory.ToString();
            FillQueueData(driverData, response.PrintQueueName);
        }

        internal static void UpdateTelemetryDataForSmartDriverInstallation(PsdrInstallPrinterResponse response, bool isInstall = false, bool isUpgrade = false, bool isDXPInstall = false)
        {
            TelemetryDriverData driverData = response.TelemetryDriverData;
            if (isInstall || isDXPInstall)
            {
                driverData.installDriverAPIResultCode = response.Result.ToString();
            }
            if (isUpgrade)
            {
                driverData.updateDriverAPIResultCode = response.Result.ToString();
            }
            driverData.eventTriggerReason = isDXPInstall ? "DXP Install" : isUpgrade ? "Upgrade" : "Install";
            FillQueueData(driverData, response.PrintQueueName);
        }

        internal static void CollectTelemetryDataForInstallation(PsdrInstallPrinterResponse response, string printQueueType, bool userOptIn)
        {
            if (response == null)
            {
                return;
            }
            response.TelemetryDriverData.printQueueType = printQueueType;
            response.TelemetryDriverData.apiFailureErrorContext = response.Result == PsdrInstallResult.Success ? "" : response.Message;
            Send("Installation", response.TelemetryDriverData, userOptIn);
        }

        internal static void CollectTelemetryDataForInstallMetaData(PsdrInstallDXPResponse response, bool userOptIn)
        {
            response.TelemetryDriverData.installDriverAPIResultCode = response.Result.ToString();
            Send("InstallMetaData", response.TelemetryDriverData, userOptIn);
        }

        internal static void CollectTelemetryDataForDeletion(string printQueueName, bool userOptIn)
        {
            Send("Deletion", new TelemetryDriverData { printerFriendlyName = printQueueName }, userOptIn);
        }

        /// <summary>The printer's IPv6 address from its LEDM pages; empty when it has none.</summary>
        internal static string GetIPV6Address(string ipv4Address)
        {
            return XmlUtil.GetIPAddressesFromLEDM(ipv4Address)?.FirstOrDefault(ip => ip.Contains(":")) ?? "";
        }

        private static void FillQueueData(TelemetryDriverData driverData, string printQueueName)
        {
            SystemPrintQueue queue = string.IsNullOrEmpty(printQueueName) ? null
                : Helpers.PrintQueueHelper.GetSystemPrintQueueList().FirstOrDefault(q => q.Name == printQueueName);
            if (queue != null)
            {
                driverData.printerFriendlyName = queue.Name;
                driverData.isDefaultQueue = queue.IsDefault.ToString();
                driverData.driverName = CommonUtil.ReadPrintersRegistryData(queue.Name, "Printer Driver");
                driverData.portName = CommonUtil.ReadPrintersRegistryData(queue.Name, "Port");
            }
        }

        private static void Send(string eventName, object data, bool userOptIn)
        {
            if (userOptIn)
            {
                LoggerUtil.LogInfo($"Telemetry {eventName}: " + JsonConvert.SerializeObject(new
                {
                    appInstanceId = HPSmartAppInstanceId,
                    systemUuid = CommonUtil.ReadSystemUUID(),
                    osName = CommonUtil.ReadSystemOSName(),
                    data,
                }));
            }
        }
    }
}
