using System.Collections.Generic;

namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>Windows service states (SERVICE_STATUS dwCurrentState) by name.</summary>
    public static class WinServiceState
    {
        private static readonly string[] names = { "Unknown", "Stopped", "StartPending", "StopPending", "Running", "ContinuePending", "PausePending", "Paused" };

        /// <summary>"Running" for 4; "Unknown" for a number Windows does not use.</summary>
        public static string GetServiceStateName(ulong state)
        {
            return state < (ulong)names.Length ? names[state] : names[0];
        }
    }

    /// <summary>Windows service startup types (dwStartType).</summary>
    public static class ServiceStartupType
    {
        public const ulong Auto = 2;

        private static readonly string[] names = { "Boot", "System", "Auto", "Manual", "Disabled" };

        /// <summary>"Auto" for 2; "Unknown" for a number Windows does not use.</summary>
        public static string GetTypeName(ulong startupType)
        {
            return startupType < (ulong)names.Length ? names[startupType] : "Unknown";
        }
    }

    /// <summary>Names of the Windows services the tests look after.</summary>
    public static class ServiceName
    {
        public const string Spooler = "Spooler";
    }

    /// <summary>The text of each problem and fix action, where a test gives none of its own.</summary>
    public static class Messages
    {
        public static readonly Dictionary<DetectedProblemId, string> ProblemMessages = new Dictionary<DetectedProblemId, string>
        {
            [DetectedProblemId.NoProblemId] = "No problem found.",
            [DetectedProblemId.SpoolerNotRunning] = "The print spooler service is not running.",
            [DetectedProblemId.SpoolerServiceStartupTypeNotAuto] = "The print spooler service does not start automatically.",
            [DetectedProblemId.JobsStuckInPrintQueue] = "Print jobs are stuck in the print queue.",
            [DetectedProblemId.PrinterStateOffline] = "The printer is offline.",
            [DetectedProblemId.UsePrinterOfflineChecked] = "The print queue is set to use the printer offline.",
            [DetectedProblemId.PrinterConnectionProblem] = "The printer cannot be reached.",
            [DetectedProblemId.PortDoesNotExist] = "The print queue's port does not exist.",
            [DetectedProblemId.PortIPAddressUnreachable] = "The IP address of the print queue's port cannot be reached.",
            [DetectedProblemId.PortMismatchDetected] = "The print queue's port does not lead to the printer.",
            [DetectedProblemId.GroupKeyFailure] = "The printer's network group key failed.",
            [DetectedProblemId.DeviceInstanceIsDisabled] = "The printer is disabled in Device Manager.",
            [DetectedProblemId.DeviceRestartNeeded] = "The printer device needs a restart.",
            [DetectedProblemId.DeviceSWUninstallNeeded] = "The printer device software needs to be uninstalled.",
            [DetectedProblemId.PrinterStatePaused] = "The printer is paused.",
            [DetectedProblemId.PrinterStateError] = "The printer is in an error state.",
            [DetectedProblemId.PrinterStatePendingDeletion] = "The printer is being deleted.",
            [DetectedProblemId.PrinterStatePaperJam] = "Paper is jammed in the printer.",
            [DetectedProblemId.PrinterStateOutOfPaper] = "The printer is out of paper.",
            [DetectedProblemId.PrinterStatePaperProblem] = "The printer has a paper problem.",
            [DetectedProblemId.PrinterStateOutputBinFull] = "The printer's output bin is full.",
            [DetectedProblemId.PrinterStateNotAvailable] = "The printer is not available.",
            [DetectedProblemId.PrinterStateNoToner] = "The printer is out of toner.",
            [DetectedProblemId.PrinterStatePagePunt] = "The printer cannot print the current page.",
            [DetectedProblemId.PrinterStateUserIntervention] = "The printer needs user intervention.",
            [DetectedProblemId.PrinterStateOutOfMemory] = "The printer is out of memory.",
            [DetectedProblemId.PrinterStateDoorOpen] = "A door of the printer is open.",
            [DetectedProblemId.PrinterStateServerUnknown] = "The printer's server state is unknown.",
            [DetectedProblemId.PrinterStateServerOffline] = "The printer's server is offline.",
            [DetectedProblemId.PrinterStateNeedDriverUpdate] = "The printer needs a driver update.",
        };

        public static readonly Dictionary<FixActionId, string> ActionMessages = new Dictionary<FixActionId, string>
        {
            [FixActionId.NoAction] = "No action taken.",
            [FixActionId.StartSpoolerService] = "Started the print spooler service.",
            [FixActionId.SetSpoolerServiceStartupTypeAuto] = "Set the print spooler service to start automatically.",
            [FixActionId.ClearAllPrintJobs] = "Cleared all print jobs.",
            [FixActionId.SetPrinterStatusResume] = "Resumed the printer.",
            [FixActionId.UncheckUsePrinterOffline] = "Turned off using the printer offline.",
            [FixActionId.CheckDeviceOnline] = "Checked that the printer is online.",
            [FixActionId.PingDevice] = "Pinged the printer.",
            [FixActionId.CreateTcpIpPort] = "Created a TCP/IP port for the printer.",
            [FixActionId.AssignMatchingPrinterPort] = "Assigned the port that leads to the printer.",
            [FixActionId.AssignNewPrinterPort] = "Assigned a new port to the print queue.",
            [FixActionId.AddIPV6ToRoutingTablePermanently] = "Added the printer's IPv6 route.",
            [FixActionId.GroupKeyFailureMacAddressUnavailable] = "The printer's MAC address is not available.",
            [FixActionId.DeviceEnable] = "Enabled the printer in Device Manager.",
        };
    }

    /// <summary>The device properties the library asks Windows for.</summary>
    public static class DeviceInfoVocabulary
    {
        public static readonly string[] RequestedUSBDeviceInterfaceAdditionalProperties =
        {
            "System.Devices.DeviceInstanceId",
            "System.Devices.ContainerId",
            "System.Devices.InterfaceEnabled",
        };

        public static readonly string[] RequestedPrintQueueAdditionalProperties =
        {
            "System.Devices.DeviceInstanceId",
            "System.Devices.ContainerId",
            "System.ItemNameDisplay",
            "System.DeviceInterface.PrinterDriverName",
            "System.DeviceInterface.PrinterPortName",
        };

        public static readonly string[] RequestedPrintQueuePnPAdditionalProperties =
        {
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},14",
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},9",
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},10",
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},13",
            "{A45C254E-DF1C-4EFD-8020-67D146A850E0},36",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},2",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},3",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},4",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},5",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},8",
            "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},9",
            "System.Devices.Parent",
            "System.Devices.IsNetworkConnected",
            "System.Devices.CategoryIds",
            "System.Devices.DeviceHasProblem",
            "System.Devices.NotWorkingProperly",
            "System.DeviceInterface.PrinterDriverDirectory",
        };

        public static readonly string[] RequestedContainerPnpProperties =
        {
            "System.Devices.ModelName",
            "System.Devices.ModelNumber",
        };
    }
}
