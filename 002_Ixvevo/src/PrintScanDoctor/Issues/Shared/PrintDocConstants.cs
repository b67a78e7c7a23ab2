/*
 * Defines plain data records: print-health-monitor settings, print-subsystem state and four kinds
 * of telemetry covering device info, diagnose results, driver operations and queue details. None
 * has behavior beyond a constructor that sets strings to empty, numbers to 0 and flags to false,
 * so readers get empty values instead of null until a field is filled. Several members named like
 * flags, such as isDefault or isShared, are strings, so whoever fills them chooses the text.
 * DiagnosticsData holds PrintSubSystem and PrintHealthMonitorData twice each, as initial and final
 * copies.
 */
using System;

namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    /// <summary>
    /// DiagnosticsData creates one of these for its initial side and one for its final side but
    /// fills neither, so their values come from whatever code assigns them later.
    /// </summary>
    public class PrintHealthMonitorData
    {
        public string state { get; set; }
        public string phmTaskState { get; set; }
        public string monitorTimeTriggerState { get; set; }
        /// <summary>
        /// An int that defaults to 0, so an unset interval reads the same as a real interval of 0.
        /// </summary>
        public int monitorTimeTriggerInterval { get; set; }
        public string monitorNetworkConnectTriggerState { get; set; }
        public string monitorPortChangeTriggerState { get; set; }
        public string phmLogonTaskState { get; set; }
        public string monitorLogonIdleTriggerState { get; set; }

        /// <summary>
        /// String.Empty and string.Empty are the same value, so every string member starts empty
        /// regardless of which spelling is used.
        /// </summary>
        public PrintHealthMonitorData()
        {
            this.state = String.Empty;
            this.phmTaskState = String.Empty;
            this.monitorTimeTriggerState = String.Empty;
            this.monitorTimeTriggerInterval = 0;
            this.monitorNetworkConnectTriggerState = string.Empty;
            this.monitorPortChangeTriggerState = string.Empty;
            this.phmLogonTaskState = String.Empty;
            this.monitorLogonIdleTriggerState = string.Empty;
        }
    }

    /// <summary>
    /// DiagnosticsData sets only spoolerState here, using service state names; every other member
    /// stays empty unless other code fills it.
    /// </summary>
    public class PrintSubSystem
    {
        public string printSubSystemState { get; set; }
        public string spoolerState { get; set; }
        public string spoolerServiceStartUpType { get; set; }
        public string devMgrPrintQueueNodeStatus { get; set; }
        public string devMgrPrinterNodeStatus { get; set; }
        public string printerState { get; set; }
        /// <summary>
        /// This and the two offline members are strings, so an unset value is empty text rather
        /// than false.
        /// </summary>
        public string foundPortMismatch { get; set; }
        public string isPrinterStatusOffline { get; set; }
        public string isPrinterAttributeOffline { get; set; }

        /// <summary>
        /// Assigns all nine string members to empty, in an order different from their declarations.
        /// </summary>
        public PrintSubSystem()
        {
            this.printSubSystemState = String.Empty;
            this.spoolerState = String.Empty;
            this.foundPortMismatch = String.Empty;
            this.isPrinterStatusOffline = String.Empty;
            this.isPrinterAttributeOffline = String.Empty;
            this.printerState = String.Empty;
            this.devMgrPrinterNodeStatus = String.Empty;
            this.devMgrPrintQueueNodeStatus = String.Empty;
            this.spoolerServiceStartUpType = String.Empty;
        }
    }

    /// <summary>
    /// Mixes real bools (printerInGuestNetwork, mdns, wsd, ipp, ipps) with string-typed members
    /// such as ipv4Enabled, ipv6Enabled, isLatest and isAutoFWUpdateEnabled, which start as empty
    /// text rather than false.
    /// </summary>
    public class TelemetryDeviceInfoData
    {
        public string printerModelName { get; set; }
        public string printerFriendlyName { get; set; }
        public string printerSKUNumber { get; set; }
        public string printerUuid { get; set; }
        public string printerSerialNumber { get; set; }
        public string connectionState { get; set; }
        public string printerConnectionType { get; set; }
        public string networkInterfaceName { get; set; }
        public string networkInterfaceType { get; set; }
        public bool printerInGuestNetwork { get; set; }
        public string printerHostname { get; set; }
        public string fwVersion { get; set; }
        /// <summary>
        /// Stamped when the record is constructed, not when it is used, so a record built early
        /// carries that earlier time.
        /// </summary>
        public DateTime onDate { get; set; }
        public string isLatest { get; set; }
        public string isAutoFWUpdateEnabled { get; set; }
        public bool mdns { get; set; }
        public bool wsd { get; set; }
        public bool ipp { get; set; }
        public bool ipps { get; set; }
        public string ipv4Enabled { get; set; }
        public string ipv4ConfigMethod { get; set; }
        public string ipv4Address { get; set; }
        public string ipv6Enabled { get; set; }
        public string ipv6ConfigMethod { get; set; }
        public string ipv6Address { get; set; }
        public string ssid { get; set; }
        public string associatedBssid { get; set; }
        public string routerModelname { get; set; }
        public string authentication { get; set; }
        /// <summary>
        /// channel and the two signal values default to 0, which cannot be told apart from a
        /// measured 0.
        /// </summary>
        public int channel { get; set; }
        public string band { get; set; }
        public int signalQualityStrength { get; set; }
        public int signalQualityNoise { get; set; }
        public string ModelName { get; set; }

        public TelemetryDeviceInfoData()
        {
            printerModelName = String.Empty;
            printerFriendlyName = String.Empty;
            printerSKUNumber = String.Empty;
            printerUuid = String.Empty;
            printerSerialNumber = String.Empty;
            connectionState = String.Empty;
            printerConnectionType = String.Empty;
            networkInterfaceName = String.Empty;
            networkInterfaceType = String.Empty;
            printerInGuestNetwork = false;
            printerHostname = String.Empty;
            fwVersion = String.Empty;
            // DateTime.Now.ToUniversalTime() yields the current instant as a UTC value, the same
            // as DateTime.UtcNow.
            onDate = DateTime.Now.ToUniversalTime();
            isLatest = String.Empty;
            isAutoFWUpdateEnabled = String.Empty;
            mdns = false;
            wsd = false;
            ipp = false;
            ipps = false;
            ipv4Enabled = string.Empty;
            ipv4ConfigMethod = string.Empty;
            ipv4Address = String.Empty;
            ipv6Enabled = string.Empty;
            ipv6ConfigMethod = string.Empty;
            ipv6Address = String.Empty;
            ssid = String.Empty;
            associatedBssid = String.Empty;
            routerModelname = String.Empty;
            authentication = String.Empty;
            channel = 0;
            band = String.Empty;
            signalQualityStrength = 0;
            signalQualityNoise = 0;
            ModelName = String.Empty;
        }
    }

    /// <summary>
    /// issueFound is the only bool. Results, elapsed time and error contexts are all text, so
    /// numeric or structured values have to be turned into strings before they are stored.
    /// </summary>
    public class TelemetryDiagnoseData
    {
        public string issueId { get; set; }
        public string issueName { get; set; }
        public bool issueFound { get; set; }
        public string detectedProblems { get; set; }
        public string diagnoseResult { get; set; }
        public string printQueueType { get; set; }
        public string fixResult { get; set; }
        /// <summary>
        /// Elapsed time is a string here, whereas TelemetryDriverData keeps its elapsed times as
        /// ints.
        /// </summary>
        public string diagnosticsAPITimeElapsed { get; set; }
        public string diagnoseApiFailureErrorContext { get; set; }
        public string resolutionDetails { get; set; }
        public string fixApiFailureErrorContext { get; set; }

        /// <summary>
        /// Sets every string member to empty and issueFound to false; resolutionDetails is assigned
        /// last, out of declaration order, but is still covered.
        /// </summary>
        public TelemetryDiagnoseData()
        {
            issueId = String.Empty;
            issueName = String.Empty;
            issueFound = false;
            detectedProblems = String.Empty;
            diagnoseResult = String.Empty;
            printQueueType = String.Empty;
            fixResult = String.Empty;
            diagnosticsAPITimeElapsed = String.Empty;
            diagnoseApiFailureErrorContext = String.Empty;
            fixApiFailureErrorContext = string.Empty;
            resolutionDetails = String.Empty;
        }
    }

    /// <summary>
    /// Install and update result codes are strings while their elapsed times are ints starting at
    /// 0. isDefaultQueue and isSharedQueue are strings, unlike the bool IsDefault and IsShared on
    /// PrintQueue.
    /// </summary>
    public class TelemetryDriverData
    {
        public string installDriverAPIResultCode { get; set; }
        public string updateDriverAPIResultCode { get; set; }
        public int installDriverAPITimeElapsed { get; set; }
        public int updateDriverAPITimeElapsed { get; set; }
        public string printerFriendlyName { get; set; }
        public string printQueueType { get; set; }
        public string isDefaultQueue { get; set; }
        public string isSharedQueue { get; set; }
        public string dxpModelName { get; set; }
        public string hardwareId { get; set; }
        public string driverName { get; set; }
        public string portName { get; set; }
        public string ipAddress { get; set; }
        public string uuid { get; set; }
        public string networkCategory { get; set; }
        public string apiFailureErrorContext { get; set; }
        public string ModelName { get; set; }
        public string eventTriggerReason { get; set; }

        public TelemetryDriverData()
        {
            installDriverAPIResultCode = String.Empty;
            updateDriverAPIResultCode = String.Empty;
            installDriverAPITimeElapsed = 0;
            updateDriverAPITimeElapsed = 0;
            printerFriendlyName = String.Empty;
            printQueueType = String.Empty;
            isDefaultQueue = String.Empty;
            isSharedQueue = String.Empty;
            dxpModelName = String.Empty;
            hardwareId = String.Empty;
            driverName = String.Empty;
            portName = String.Empty;
            ipAddress = String.Empty;
            uuid = String.Empty;
            networkCategory = String.Empty;
            apiFailureErrorContext = string.Empty;
            ModelName = string.Empty;
            eventTriggerReason = string.Empty;
        }
    }

    /// <summary>
    /// Several names resemble PrintQueue members but with other types: isDefault, isShared,
    /// isPrinterPaused and isTelemetrySendingThresholdReached are strings here, while
    /// numOfJobStuckInQueue and diagnoseSuccessCounterVal are ints.
    /// </summary>
    public class TelemetryPrintQueueData
    {
        public string printQueueState { get; set; }
        public string friendlyName { get; set; }
        public string type { get; set; }
        public string isDefault { get; set; }
        public string isShared { get; set; }
        public string dxpModelName { get; set; }
        public string containerId { get; set; }
        public string instanceId { get; set; }
        public string hardwareId { get; set; }
        public string driverName { get; set; }
        public string portName { get; set; }
        public string creationTimePortName { get; set; }
        public string isPrinterPaused { get; set; }
        public string printQueueStatus { get; set; }
        public string portIpAddress { get; set; }
        public int numOfJobStuckInQueue { get; set; }
        public string printerOfflineFixPortName { get; set; }
        public string isTelemetrySendingThresholdReached { get; set; }
        public int diagnoseSuccessCounterVal { get; set; }
        public string pingStatus { get; set; }

        /// <summary>
        /// Strings start empty and the two counts start at 0, so a record whose fields were never
        /// set still has no null members.
        /// </summary>
        public TelemetryPrintQueueData()
        {
            printQueueState = String.Empty;
            friendlyName = String.Empty;
            type = String.Empty;
            isDefault = String.Empty;
            isShared = String.Empty;
            dxpModelName = String.Empty;
            containerId = String.Empty;
            instanceId = String.Empty;
            hardwareId = String.Empty;
            driverName = String.Empty;
            portName = String.Empty;
            creationTimePortName = String.Empty;
            isPrinterPaused = String.Empty;
            printQueueStatus = String.Empty;
            portIpAddress = String.Empty;
            numOfJobStuckInQueue = 0;
            printerOfflineFixPortName = String.Empty;
            isTelemetrySendingThresholdReached = String.Empty;
            diagnoseSuccessCounterVal = 0;
            pingStatus = String.Empty;
        }
    }
}
