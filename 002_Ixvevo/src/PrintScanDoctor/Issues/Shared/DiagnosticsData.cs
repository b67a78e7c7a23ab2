/*
 * Collects facts about one print queue into an initial record and a final record that start out
 * equal and can then be changed apart. The constructor that takes a queue name reads the device
 * container and the Spooler state. It then reads the queue's port, driver and stored counters, and
 * works out address, container and model details, each step using fields set by earlier ones.
 * Finally it logs the result and copies the queue record into the final side. Exceptions inside
 * its try block are caught and logged, so anything filled in before a failure stays.
 * UpdatePortData and UpdateDeviceData change only the initial record and the device field.
 */
using System;

namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    internal class DiagnosticsData
    {
        /// <summary>
        /// Set only when the constructor catches an exception whose HResult is 1722; any other
        /// failure leaves it null, so callers can tell that one case apart from the rest.
        /// </summary>
        internal Exception diagnosticDataException { get; set; }

        /// <summary>
        /// Initial queue record. It stays null with the parameterless constructor, or when the
        /// container lookup returns null, and UpdatePortData needs it to be non-null.
        /// </summary>
        internal PrintQueue PrintQueueData { get; set; }

        /// <summary>
        /// Under the name-based constructor this is never null: it starts as an empty PrintQueue
        /// and is replaced by a shallow copy of PrintQueueData once that exists.
        /// </summary>
        internal PrintQueue finalPrintQueueData { get; set; }

        internal PrintSubSystem PrintSubSystem { get; set; }

        /// <summary>
        /// Filled from a fresh Spooler status read taken after EnsureSpoolerRunning, whereas
        /// PrintSubSystem gets the state that call passes back through its out value.
        /// </summary>
        internal PrintSubSystem finalPrintSubSystem { get; set; }

        internal PrintHealthMonitorData PrintHealthMonitorData { get; set; }

        /// <summary>
        /// Both health-monitor records are created empty by each constructor and are not filled
        /// anywhere in this class.
        /// </summary>
        internal PrintHealthMonitorData finalPrintHealthMonitorData { get; set; }

        internal Device RealDeviceData { get; set; }

        internal bool DevOnlyRecord { get; set; }

        /// <summary>
        /// Stores the given reference as is, with no copy.
        /// </summary>
        internal void UpdateDeviceData(Device device)
        {
            RealDeviceData = device;
        }

        /// <summary>
        /// Changes only the initial record, so finalPrintQueueData keeps the port it was copied
        /// with. The IP address is read again for the new port name rather than carried over.
        /// </summary>
        internal void UpdatePortData(string portName)
        {
            this.PrintQueueData.PortName = portName;
            this.PrintQueueData.IpAddress = Utils.PortUtil.ReadPrinterPortIpAddress(portName);
        }

        /// <summary>
        /// Creates empty subsystem and health-monitor pairs but leaves both queue records null, so
        /// PrintQueueData must be assigned before UpdatePortData is used.
        /// </summary>
        public DiagnosticsData()
        {
            this.PrintSubSystem = new PrintSubSystem();
            this.finalPrintSubSystem = new PrintSubSystem();
            this.PrintHealthMonitorData = new PrintHealthMonitorData();
            this.finalPrintHealthMonitorData = new PrintHealthMonitorData();
            diagnosticDataException = null;
        }

        /// <summary>
        /// The order of the steps matters. The port name chosen from the queue info is the one
        /// whose address is read, and the container id settled below is the one used for the
        /// friendly and model names.
        /// </summary>
        internal DiagnosticsData(string printQueueName)
        {
            Utils.LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            // Created before the try block so the final record is non-null even if the first step
            // inside throws.
            this.finalPrintQueueData = new PrintQueue();
            try
            {
                this.PrintSubSystem = new PrintSubSystem();
                this.finalPrintSubSystem = new PrintSubSystem();
                this.PrintHealthMonitorData = new PrintHealthMonitorData();
                this.finalPrintHealthMonitorData = new PrintHealthMonitorData();

                // Get print queue details
                this.PrintQueueData = Utils.CommonUtil.GetDeviceContainerProperties(printQueueName, null);

                // A null container result skips everything below without raising an exception.
                // PrintQueueData stays null and the final record stays empty.
                if (PrintQueueData != null)
                {
                    ulong SpoolerServiceState;
                    Utils.ServiceUtil.EnsureSpoolerRunning(out SpoolerServiceState);

                    // Read Spooler system state value
                    this.PrintSubSystem.spoolerState = Enums.WinServiceState.GetServiceStateName(SpoolerServiceState);
                    finalPrintSubSystem.spoolerState = Enums.WinServiceState.GetServiceStateName(Utils.ServiceUtil.GetServiceStatus("Spooler"));

                    Enums.PrintQueueInfo printQueueInfo = Utils.PrintUtil.GetPrintQueueInfo(printQueueName);

                    // Port and driver names from the queue info replace the container values only
                    // when non-empty, so an empty answer does not wipe a value already present.
                    if (!string.IsNullOrEmpty(printQueueInfo.portName))
                    {
                        this.PrintQueueData.PortName = printQueueInfo.portName;
                    }
                    if (!string.IsNullOrEmpty(printQueueInfo.driverName))
                    {
                        this.PrintQueueData.DriverName = printQueueInfo.driverName;
                    }

                    this.PrintQueueData.IsRoamQueue = printQueueInfo.isRoamQueue;
                    this.PrintQueueData.RoamQueuePortName = printQueueInfo.roamQueuePortName;
                    this.PrintQueueData.PrinterOfflineFixPortName = printQueueInfo.printerOfflineFixPortName;
                    // Each stored info string holds a count and a time separated by '#'; for "3#t"
                    // the count becomes 3 and the time "t". A value that fails to parse, has no
                    // '#' or is null throws and is ignored. Assignments already made stay, so a
                    // good success string with a bad run-count string still sets both success
                    // fields.
                    try
                    {
                        this.PrintQueueData.diagonoseAndFixSuccessCount = Int32.Parse(printQueueInfo.diagonoseAndFixSuccessInfo.Split('#')[0]);
                        this.PrintQueueData.diagonoseAndFixSuccessLastUpdateTime = printQueueInfo.diagonoseAndFixSuccessInfo.Split('#')[1];
                        this.PrintQueueData.diagonoseAndFixDailyRunCount = Int32.Parse(printQueueInfo.diagonoseAndFixRunCountInfo.Split('#')[0]);
                        this.PrintQueueData.diagonoseAndFixLastRunTime = printQueueInfo.diagonoseAndFixRunCountInfo.Split('#')[1];
                    }
                    catch (Exception) { }

                    // Looked up only for a non-blank offline-fix port name; a failed lookup leaves
                    // the address unchanged.
                    if (!string.IsNullOrWhiteSpace(this.PrintQueueData.PrinterOfflineFixPortName))
                    {
                        try
                        {
                            this.PrintQueueData.PrinterOfflineFixPortIPAddress = Utils.PortUtil.ReadTcpIpPortIpAddress(this.PrintQueueData.PrinterOfflineFixPortName);
                        }
                        catch (Exception) { }
                    }

                    // Only non-roam queues get the port-based lookups below. A roam queue keeps
                    // whatever address and container id it already had and gets the fixed model
                    // name "RoamQueue".
                    if (!this.PrintQueueData.IsRoamQueue)
                    {
                        this.PrintQueueData.QueueCreationTimePortName = Utils.PortUtil.GetPortNameFromPnpDeviceInstanceId(printQueueName);
                        // Uses PortName as it stands after the queue-info override above.
                        this.PrintQueueData.IpAddress = Utils.PortUtil.ReadPrinterPortIpAddress(this.PrintQueueData.PortName);

                        // A creation-time port starting with "WSD-" supplies the container id
                        // directly and takes precedence over the offline-fix port name.
                        if (!String.IsNullOrWhiteSpace(this.PrintQueueData.QueueCreationTimePortName) && this.PrintQueueData.QueueCreationTimePortName.StartsWith("WSD-"))
                        {
                            string newContainerId = Utils.PortUtil.GetWsdPortContainerId(this.PrintQueueData.QueueCreationTimePortName);
                            Utils.LoggerUtil.LogInfo("Found more exact container Current ID [" + this.PrintQueueData.QueueContainerId + "] New ID [" + newContainerId + "]");
                            this.PrintQueueData.QueueContainerId = newContainerId;
                        }
                        else if (!string.IsNullOrWhiteSpace(printQueueInfo.printerOfflineFixPortName))
                        {
                            // Otherwise the container id is the second '_'-separated part of the
                            // offline-fix port name, so "A_B_C" gives "B". A name without '_'
                            // splits into one part and indexing [1] throws, so the whole name is
                            // used instead: "ABC" gives "ABC".
                            try
                            {
                                this.PrintQueueData.QueueContainerId = printQueueInfo.printerOfflineFixPortName.Split('_')[1];
                            }
                            catch (Exception)
                            {
                                this.PrintQueueData.QueueContainerId = printQueueInfo.printerOfflineFixPortName;
                            }
                        }

                        // get friendly container name
                        this.PrintQueueData.ContainerIdFriendlyName = Utils.PortUtil.ReadContainerIdFriendlyName(this.PrintQueueData.QueueContainerId);

                        // The model name is read from the same container id with the second
                        // argument true. When that comes back empty, the earlier model name is
                        // restored, so a failed lookup does not erase it.
                        string oldModelName = this.PrintQueueData.ModelName;
                        this.PrintQueueData.ModelName = Utils.PortUtil.ReadContainerIdFriendlyName(this.PrintQueueData.QueueContainerId, true);
                        if (string.IsNullOrEmpty(this.PrintQueueData.ModelName) && !string.IsNullOrEmpty(oldModelName))
                        {
                            this.PrintQueueData.ModelName = oldModelName;
                        }
                    }
                    else
                    {
                        this.PrintQueueData.ModelName = "RoamQueue";
                    }

                    // Runs for roam and non-roam queues alike and derives the number from
                    // DxpModelName, which this constructor does not change.
                    this.PrintQueueData.DxpModelNumber = Utils.CommonUtil.ExtractModelNumber(this.PrintQueueData.DxpModelName);

                    this.PrintQueueData.HardwareId = Utils.CommonUtil.GetHardwareId(printQueueName);

                    // The log text is built from the initial record just before the copy, so it
                    // shows exactly the values the final record starts with.
                    string tempData = "\r\nDiagnostics Data (Initial Values):\r\n"
                        + "\t=====> QueueName = " + PrintQueueData.QueueName + "\r\n"
                        + "\t=====> ModelName = " + PrintQueueData.ModelName + "\r\n"
                        + "\t=====> ContainerIdFriendlyName = " + PrintQueueData.ContainerIdFriendlyName + "\r\n"
                        + "\t=====> DxpModelName = " + PrintQueueData.DxpModelName + "\r\n"
                        + "\t=====> CurrentPortName = " + PrintQueueData.PortName + "\r\n"
                        + "\t=====> CurrentPortIPAddress = " + PrintQueueData.IpAddress + "\r\n"
                        + "\t=====> QueueCreationTimePortName = " + PrintQueueData.QueueCreationTimePortName + "\r\n"
                        + "\t=====> PrinterOfflineFixPortName = " + PrintQueueData.PrinterOfflineFixPortName + "\r\n"
                        + "\t=====> PrinterOfflineFixPortIpAddress = " + PrintQueueData.PrinterOfflineFixPortIPAddress + "\r\n"
                        + "\t=====> DriverName = " + PrintQueueData.DriverName + "\r\n"
                        + String.Format("\t=====> IsRoamQueue = {0}\r\n", this.PrintQueueData.IsRoamQueue)
                        + "\t=====> RoamQueuePortName = " + PrintQueueData.RoamQueuePortName + "\r\n"
                        + "\t=====> QueueContainerId = " + PrintQueueData.QueueContainerId + "\r\n"
                        + "\t=====> QueueInstanceId = " + PrintQueueData.QueueInstanceId + "\r\n"
                        + String.Format("\t=====> DiagonoseAndFixSuccessCount = {0}\r\n", PrintQueueData.diagonoseAndFixSuccessCount)
                        + "\t=====> diagonoseAndFixSuccessLastUpdateTime = " + PrintQueueData.diagonoseAndFixSuccessLastUpdateTime + "\r\n";

                    // MemberwiseClone copies every member. Since PrintQueue holds only strings,
                    // ints and bools, setting a field on one record afterwards does not change the
                    // other.
                    this.finalPrintQueueData = this.PrintQueueData.ShallowCopy();
                    Utils.LoggerUtil.LogMultiLineInfo(tempData);
                }
            }
            catch (Exception ex)
            {
                // Only HResult 1722 is kept for callers; any other exception is only logged.
                // Either way, the steps of the try block after the failing one are skipped.
                if (ex.HResult == 1722)
                {
                    diagnosticDataException = ex;
                }
                // The final snapshot gets whatever was filled in before the failure, so both
                // snapshots agree up to that point; it stays the empty record when the failure
                // came before PrintQueueData was set.
                this.finalPrintQueueData = this.PrintQueueData?.ShallowCopy() ?? this.finalPrintQueueData;
                Utils.LoggerUtil.LogException(ex);
            }
            // Reached on both the normal and the failing path, since the catch does not rethrow.
            Utils.LoggerUtil.LogExit();
        }
    }

    /// <summary>
    /// Flat record of one queue's identity, driver, port and status fields plus the stored
    /// diagnose-and-fix counters and times. The constructor sets each string member to empty except
    /// PrinterOfflineFixPortIPAddress, which starts null until assigned.
    /// </summary>
    internal class PrintQueue
    {
        internal string QueueName { get; set; }
        internal bool IsDefault { get; set; }
        internal bool IsShared { get; set; }
        internal bool IsRoamQueue { get; set; }
        internal string DxpModelName { get; set; }
        internal string DxpModelNumber { get; set; }
        internal string QueueContainerId { get; set; }
        internal string QueueInstanceId { get; set; }
        internal string HardwareId { get; set; }
        internal string DriverName { get; set; }
        internal string RoamQueuePortName { get; set; }
        internal string PortName { get; set; }
        internal string QueueCreationTimePortName { get; set; }
        internal string PrinterOfflineFixPortName { get; set; }
        internal string IpAddress { get; set; }
        internal string PrinterOfflineFixPortIPAddress { get; set; }
        internal string serialNumber { get; set; }
        internal string Parent { get; set; }
        internal string CompatibleIds { get; set; }
        internal string Category { get; set; }
        internal string Manufacturer { get; set; }
        internal string DriverDate { get; set; }
        internal string DriverVersion { get; set; }
        internal string DriverDesc { get; set; }
        internal string DriverProvider { get; set; }
        internal string DeviceClass { get; set; }
        internal string InstallState { get; set; }
        internal string DeviceHasProblem { get; set; }
        internal string NotWorkingProperly { get; set; }
        internal string IsNetworkConnected { get; set; }
        internal string PrinterDriverDirectory { get; set; }
        internal string DriverInfName { get; set; }
        internal string MatchingDeviceId { get; set; }
        internal string DeviceClassGuid { get; set; }
        internal string printQueueState { get; set; }
        internal string pingStatus { get; set; }
        internal string isPrinterPaused { get; set; }
        internal string printQueueStatus { get; set; }
        internal int numJobsStuckInQueue { get; set; }
        internal int diagonoseAndFixDailyRunCount { get; set; }
        internal int diagonoseAndFixSuccessCount { get; set; }
        internal string diagonoseAndFixSuccessLastUpdateTime { get; set; }
        internal string diagonoseAndFixLastRunTime { get; set; }
        internal bool IsTelemetrySendingThresholdReached { get; set; }
        internal string ContainerIdFriendlyName { get; set; }
        internal string ModelName { get; set; }

        /// <summary>
        /// Returns a new record with the same member values. MemberwiseClone keeps the runtime
        /// type, so the cast never yields null here.
        /// </summary>
        public PrintQueue ShallowCopy()
        {
            return this.MemberwiseClone() as PrintQueue;
        }

        /// <summary>
        /// Strings start empty, so IsNullOrEmpty checks treat them as unset and log concatenation
        /// prints nothing for them. Counts start at 0 and flags at false.
        /// </summary>
        public PrintQueue()
        {
            QueueName = String.Empty;
            IsDefault = false;
            IsShared = false;
            IsRoamQueue = false;
            RoamQueuePortName = String.Empty;
            DxpModelName = String.Empty;
            DxpModelNumber = String.Empty;
            QueueContainerId = String.Empty;
            QueueInstanceId = String.Empty;
            HardwareId = String.Empty;
            serialNumber = String.Empty;
            DriverName = String.Empty;
            PortName = String.Empty;
            QueueCreationTimePortName = String.Empty;
            IpAddress = String.Empty;
            Parent = String.Empty;
            CompatibleIds = String.Empty;
            Category = String.Empty;
            Manufacturer = String.Empty;
            DriverDate = String.Empty;
            DriverVersion = String.Empty;
            DriverDesc = String.Empty;
            DriverProvider = String.Empty;
            DeviceClass = String.Empty;
            InstallState = String.Empty;
            DeviceHasProblem = String.Empty;
            NotWorkingProperly = String.Empty;
            IsNetworkConnected = String.Empty;
            PrinterDriverDirectory = String.Empty;
            DriverInfName = String.Empty;
            MatchingDeviceId = String.Empty;
            DeviceClassGuid = String.Empty;
            printQueueState = String.Empty;
            pingStatus = String.Empty;
            isPrinterPaused = String.Empty;
            printQueueStatus = String.Empty;
            numJobsStuckInQueue = 0;
            PrinterOfflineFixPortName = String.Empty;
            diagonoseAndFixSuccessCount = 0;
            diagonoseAndFixSuccessLastUpdateTime = String.Empty;
            diagonoseAndFixDailyRunCount = 0;
            diagonoseAndFixLastRunTime = String.Empty;
            IsTelemetrySendingThresholdReached = false;
            ContainerIdFriendlyName = String.Empty;
            ModelName = String.Empty;
        }
    }
}
