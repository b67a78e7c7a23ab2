namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>Stack the HP Smart app runs against.</summary>
    public enum stackTypes { Prod, Pie, Stage }

    public enum StartPSDrNTServiceResult { Success, FailedInternalError, UserDeclinedUAC, OperationTimedout }

    /// <summary>The user's answer to the elevation prompt of the elevated service.</summary>
    public enum UacResponse { Accepted, Declined, Timeout }

    public enum TestId { PrintSpooler, PrintJobStuckInQueue, PrinterOffline, PrintQueueErrors, PortMismatch, DriverCheck, DeviceManager, PrinterDiscovery }

    public enum GroupTestId { All, Multiple }

    public enum TestType { Common }

    public enum DiagnoseResult { NoProblemFound, ProblemFound, DiagnosticsNotSupported, InvalidTestId, RetrievePrintQueueNameFailed, InvalidPrintQueueName, UserDeclinedUAC, DesktopExtensionNotRunning, OperationTimedout, FailedInternalError }

    public enum FixResult { NotStarted, Success, Failed, FailedAutoFixNotSupported, OperationTimedout }

    public enum FixActionStatus { NotFixed, Fixed, Failed }

    public enum FWUpdate { Success, Failed_Other }

    public enum PsdrBoolResult { Unknown, True, False }

    public enum IccStatus { notApplicable, failedOther, checkForbidden, connected, failed, checkCancelled, checkCompleted }

    public enum ICCResponseCode { Success, Failed, FailedInternalError }

    public enum PsdrRegisterMonitorResult { Success, DiagnosticsNotSupported, UserDeclinedUAC, OperationTimedout, FailedInternalError }

    public enum PsdrUnregisterMonitorResult { Success, DiagnosticsNotSupported, UserDeclinedUAC, OperationTimedout, FailedInternalError }

    public enum PsdrGetTaskPropertiesResult { Success, DiagnosticsNotSupported, UserDeclinedUAC, OperationTimedout, FailedInternalError }

    public enum PsdrCreateOrUpdateTaskResult { Success, DiagnosticsNotSupported, InternalError, UserDeclinedUAC, OperationTimedout }

    public enum PsdrTaskOperation { Create, Unregister, GetTaskProperties }

    public enum PsdrInstallResult
    {
        Success, NoUpdateAvailable, DriverInstallationFailed, InvalidInputParam, InvalidIPaddress, InvalidUUID, PrintQueueCreationFailed,
        InCompatibleSmartAppVersion, DriverDownloadFailed, DriverStagingFailed, DriverUnstagingFailed, LocalPortCreationFailed,
        SetDefaultPrinterFailed, CheckForUpdateFailed, DiagnosticsNotSupported, DeviceDiscoveryFailed, FailedInternalError,
        OperationTimedout, SuccessDriverUpgradeInProgress, RoamQueueDoesNotExist, RoamQueueAlreadyExists, UserDeclinedUAC
    }

    public enum PsdrInstallDXPResult { Success, DiagnosticsNotSupported, RoamQueueDoesNotExist, DXPPackageDownloadFailed, DXPInstallationFailed, UserDeclinedUAC, OperationTimedout, FailedInternalError }

    /// <summary>Category of the Wi-Fi network the machine is on, as Windows names them.</summary>
    public enum PsdrWifiNetworkCategory { Unknown, Public, Private, Domain }

    public enum PsdrNetworkCategoryResult { Success, InvalidInputParam, CannotSetToDomainNW, DiagnosticsNotSupported, UserDeclinedUAC, OperationTimedout, FailedInternalError }

    public enum PsdrGetWirelessPassphraseResult { Success, DiagnosticsNotSupported, UserDeclinedUAC, OperationTimedout, FailedInternalError }

    /// <summary>How the machine reaches the network.</summary>
    public enum NetworkCategory { Unknown, Wifi, Ethernet }

    /// <summary>Kind of user of the machine; stored in the registry as its number.</summary>
    public enum UserType { Unknown, Home, Business }

    public enum PsdrGetUserTypeResult { Success, PSDrServiceNotRunning, RegistryKeyDoesNotExist, RegistryKeyPathDoesNotExist, FailedInternalError }

    public enum PsdrPerformICCCheckRunCountResult { Success, PSDrServiceNotRunning, RegistryKeyDoesNotExist, RegistryKeyPathDoesNotExist, FailedInternalError }

    public enum DeviceConnection { Network, Usb }

    public enum DeviceConnectionType { Network, Usb }

    public enum DeviceStatus { NoProblem, Disabled, UninstallNeeded, RestartNeeded, DriverProblem, ServiceDisabled, Unknownfailure, DeviceInstanceNotDisabled }

    /// <summary>Problems the tests detect; NoProblemId is the default.</summary>
    public enum DetectedProblemId
    {
        NoProblemId, SpoolerNotRunning, SpoolerServiceStartupTypeNotAuto, JobsStuckInPrintQueue, PrinterStateOffline, UsePrinterOfflineChecked,
        PrinterConnectionProblem, PortDoesNotExist, PortIPAddressUnreachable, PortMismatchDetected, GroupKeyFailure, DeviceInstanceIsDisabled,
        DeviceRestartNeeded, DeviceSWUninstallNeeded, PrinterStatePaused, PrinterStateError, PrinterStatePendingDeletion, PrinterStatePaperJam,
        PrinterStateOutOfPaper, PrinterStatePaperProblem, PrinterStateOutputBinFull, PrinterStateNotAvailable, PrinterStateNoToner,
        PrinterStatePagePunt, PrinterStateUserIntervention, PrinterStateOutOfMemory, PrinterStateDoorOpen, PrinterStateServerUnknown,
        PrinterStateServerOffline, PrinterStateNeedDriverUpdate
    }

    /// <summary>Fix actions the tests take.</summary>
    public enum FixActionId
    {
        NoAction, StartSpoolerService, SetSpoolerServiceStartupTypeAuto, ClearAllPrintJobs, SetPrinterStatusResume, UncheckUsePrinterOffline,
        CheckDeviceOnline, PingDevice, CreateTcpIpPort, AssignMatchingPrinterPort, AssignNewPrinterPort, AddIPV6ToRoutingTablePermanently,
        GroupKeyFailureMacAddressUnavailable, DeviceEnable
    }

    /// <summary>Print queue attribute bits (PRINTER_ATTRIBUTE_*).</summary>
    public enum PrintAttributes : long { PRINTER_ATTRIBUTE_WORK_OFFLINE = 0x400 }

    /// <summary>Print queue status bits (PRINTER_STATUS_*).</summary>
    public enum PrintStatus { PRINTER_OFFLINE = 0x80 }

    /// <summary>Print queue status bits (PRINTER_STATUS_*) the queue test reports.</summary>
    public enum PrinterState
    {
        Paused = 0x1, Error = 0x2, PendingDeletion = 0x4, PaperJam = 0x8, OutOfPaper = 0x10, PaperProblem = 0x40, OutputBinFull = 0x800,
        NotAvailable = 0x1000, NoToner = 0x40000, PagePunt = 0x80000, UserIntervention = 0x100000, OutOfMemory = 0x200000, DoorOpen = 0x400000,
        ServerUnknown = 0x800000, ServerOffline = 0x2000000, NeedDriverUpdate = 0x4000000
    }
}
