using System;
using System.Collections.Generic;
using Ixvevo.PrintScanDoctor.Issues.Shared;

namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>
    /// A print queue as the elevated service reports it (PrintUtil.GetPrintQueueInfo).
    /// </summary>
    internal class PrintQueueInfo
    {
        internal string PrinterName;
        internal string portName;
        internal string driverName;
        internal int jobsCount;
        internal int status;
        internal int attributes;
        internal bool isRoamQueue;
        internal string roamQueuePortName;
        internal string printerOfflineFixPortName;
        internal string diagonoseAndFixSuccessInfo;
        internal string diagonoseAndFixRunCountInfo;
    }

    /// <summary>
    /// The state of one device node section that DeviceUtil read.
    /// </summary>
    internal class DeviceStatusInfo
    {
        internal DeviceStatusInfo(string subSection, DeviceStatus status)
        {
            this.subSection = subSection;
            this.status = status;
        }

        internal string subSection;
        internal DeviceStatus status;
    }

    /// <summary>
    /// A problem a test found.
    /// </summary>
    public class DetectedProblemInfo
    {
        public DetectedProblemId ProblemId { get; set; }

        public string ProblemStr { get; set; }
    }

    /// <summary>
    /// A fix action a test took, and how it ended.
    /// </summary>
    public class FixActionInfo
    {
        public DetectedProblemId ProblemId { get; set; }

        public FixActionId ActionId { get; set; }

        public string ActionStr { get; set; }

        public FixActionStatus Status { get; set; }
    }

    /// <summary>
    /// Outcome of a test's diagnosis.
    /// </summary>
    public class PsdrDiagnoseInfo
    {
        public DiagnoseResult Result { get; set; }

        public string Message { get; set; }

        public List<DetectedProblemInfo> DetectedProblemList { get; set; }

        public void SetDiagnoseFailed(Exception exception)
        {
            Result = DiagnoseResult.FailedInternalError;
            Message = exception.Message;
        }
    }

    /// <summary>
    /// Outcome of a test's fix.
    /// </summary>
    public class PsdrFixInfo
    {
        public FixResult Result { get; set; }

        public string Message { get; set; }

        public string IPAddress { get; set; }

        public List<FixActionInfo> AttemptedFixActionList { get; set; }

        public void SetFixFailed(Exception exception)
        {
            Result = FixResult.Failed;
            Message = exception.Message;
        }
    }

    /// <summary>
    /// One test to run on a print queue, named directly or by its printer's serial number.
    /// </summary>
    public class PsdrTestRequest
    {
        public TestId Id { get; set; }

        public string PrintQueueName { get; set; }

        public string SerialNumber { get; set; }

        public TestType Type { get; set; }

        /// <summary>How the caller chose the queue; added to the diagnose message for telemetry.</summary>
        public string TelemetryQueueSeletionInfo { get; set; }
    }

    /// <summary>
    /// All tests, or the listed ones, to run on a print queue.
    /// </summary>
    public class PsdrGroupTestRequest
    {
        public GroupTestId Id { get; set; }

        public List<TestId> IdList { get; set; }

        public string PrintQueueName { get; set; }

        public string SerialNumber { get; set; }

        public TestType Type { get; set; }
    }

    /// <summary>
    /// Outcome of one test: its diagnosis, its fix and how long it took.
    /// </summary>
    public class PsdrTestResponse
    {
        private const int DefaultTestTimeOutInMilliSeconds = 120000;
        private const int DiscoveryTestTimeOutInMilliSeconds = 300000;

        public PsdrTestResponse(TestId id)
        {
            Id = id;
            DiagnoseInfo = new PsdrDiagnoseInfo();
            FixInfo = new PsdrFixInfo();
        }

        public TestId Id { get; set; }

        public PsdrDiagnoseInfo DiagnoseInfo { get; set; }

        public PsdrFixInfo FixInfo { get; set; }

        /// <summary>"&lt;text&gt;_&lt;milliseconds&gt;", as PsdrServiceHelper.StopTimerAndGetTimeElapsed gives it.</summary>
        public string TimeElapsed { get; set; }

        internal DiagnosticsData diagnosticsData { get; set; }

        public void SetDiagnoseFailed(Exception exception)
        {
            DiagnoseInfo.SetDiagnoseFailed(exception);
        }

        public void SetDiagnoseFailed(DiagnoseResult result, string message)
        {
            DiagnoseInfo.Result = result;
            DiagnoseInfo.Message = message;
        }

        /// <summary>The elevated service did not start: the user declined its prompt, or it timed out.</summary>
        public void SetDiagnoseFailed(UacResponse uacResponse, string timeElapsed)
        {
            DiagnoseInfo.Result = uacResponse == UacResponse.Timeout ? DiagnoseResult.OperationTimedout : DiagnoseResult.UserDeclinedUAC;
            DiagnoseInfo.Message = "The elevated service is not running: " + uacResponse;
            TimeElapsed = timeElapsed;
        }

        public void SetFixFailed(Exception exception)
        {
            FixInfo.SetFixFailed(exception);
        }

        /// <summary>How long a test may run; discovery waits for the network.</summary>
        public int GetPsdrTestTimeOutValueInMilliSeconds(TestId id)
        {
            return id == TestId.PrinterDiscovery ? DiscoveryTestTimeOutInMilliSeconds : DefaultTestTimeOutInMilliSeconds;
        }
    }

    /// <summary>
    /// The caller's settings, given at Initialize.
    /// </summary>
    public class PsdrConfigSettings
    {
        public bool userOptInValue { get; set; }

        public string hpSmartInstalledVersion { get; set; }

        public stackTypes hpSmartAppStackType { get; set; }

        public int telemetrySendingFrequency { get; set; }

        public List<string> telemetryEnabledPrinterList { get; set; }

        public string hpSmartAppDeployedUUID { get; set; }
    }

    /// <summary>
    /// An installed print queue, whether it is the default and whether it is the roam queue.
    /// </summary>
    public class SystemPrintQueue
    {
        public string Name { get; set; }

        public bool IsDefault { get; set; }

        public bool IsRoamQueue { get; set; }
    }

    /// <summary>
    /// A printer found on the network or on USB.
    /// </summary>
    public class HPDevice
    {
        public string FullModelName { get; internal set; }

        public string ModelName { get; internal set; }

        public string SerialNumber { get; internal set; }

        public string IpAddress { get; internal set; }

        public string HostName { get; internal set; }

        public string MdnsHostName { get; internal set; }

        public string UUId { get; internal set; }

        public uint VendorId { get; internal set; }

        public uint ProductId { get; internal set; }

        public DeviceConnection Connection { get; internal set; }
    }

    /// <summary>
    /// Outcome of a printer's internet connectivity check, as text for telemetry.
    /// </summary>
    public class ICCStatusResponse
    {
        public string iccStatus { get; set; }

        public string apiResultCode { get; set; }

        public string printerModelName { get; set; }

        public string isIccSupport { get; set; }

        public string failureReason { get; set; }

        public string apiFailureErrorContext { get; set; }

        public string apiTimeElapsed { get; set; }
    }

    /// <summary>
    /// The universal driver package the driver server publishes.
    /// </summary>
    public class SmartDriverPackageInfo
    {
        public string DriverName { get; set; }

        public string RQueueName { get; set; }

        public string RQueuePortName { get; set; }

        public string DriverVersion { get; set; }

        public string HPSmartMinVer { get; set; }

        public string ForcedInstall { get; set; }

        public string DriverInfFileName { get; set; }

        public string DriverPackageDownloadLink { get; set; }

        public string DXPPackageDownloadLink { get; set; }

        public string DriverPackageDownloadPath { get; set; }
    }
}
