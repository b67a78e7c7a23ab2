/*
 * Acts as a facade that forwards each public call to static helper classes, wraps most calls in
 * entry and exit logging, and turns thrown exceptions into log entries or fields on a response
 * object. Per-instance settings (opt-in flag, installed version, stack type, telemetry frequency,
 * queue and device counts, telemetry printer list) are set by the constructor, the setters or
 * either Initialize overload, and are read later by the diagnostics, install and telemetry paths.
 * Three static properties carry the model, UUID and IP of the last device install across
 * instances, so that a later smart driver install can reuse them in its telemetry. A single static
 * lock serializes service start, default-printer changes, queue deletion and user-type registry
 * access across all instances.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Helpers;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;

namespace Ixvevo.PrintScanDoctor
{
    public sealed class PrintScanDoctor
    {
        /// <summary>
        /// Static, so every instance shares one monitor; a method holding it blocks the same
        /// guarded methods on other instances. C# locks are reentrant, so a nested call on the same
        /// thread does not deadlock.
        /// </summary>
        private static readonly Object lockObj = new Object();
        /// This method used to initialize values
        public PrintScanDoctor()
        {
            // Starts opted out, with frequency 1 and both counts at zero; the telemetry printer
            // list is left null until an Initialize overload assigns it.
            this.HPSmartUserOptInValue = false;
            this.HPSmartInstalledVersion = null;
            this.HPSmartAppStackType = stackTypes.Prod;
            this.TelemetrySendingFrequency = 1;
            this.SystemPrintQueueCount = 0;
            this.DiscoveredDevicesCount = 0;
        }
        /// <summary>
        /// Static state written only by InstallPrinterDevice and read by InstallSmartDriver. It
        /// outlives the instance and is shared by all instances, so the value seen is whichever
        /// device install finished last in the process.
        /// </summary>
        internal static string LastInstalledNQueueModelName { get; set; }
        internal static string LastInstalledNQueueUUID { get; set; }
        internal static string LastInstalledNQueueIPAddress { get; set; }
        /// <summary>
        /// Opt-in flag passed to every telemetry call in this class, together with the outcome
        /// data.
        /// </summary>
        internal bool HPSmartUserOptInValue { get; set; }
        internal string HPSmartInstalledVersion { get; set; }
        internal stackTypes HPSmartAppStackType { get; set; }
        /// <summary>
        /// Passed to TelemetryUtil.IsTelemetrySendingAllowed in _RunSingleTest together with the
        /// printer list and the opt-in flag.
        /// </summary>
        internal int TelemetrySendingFrequency { get; set; }
        internal int SystemPrintQueueCount { get; set; }
        internal int DiscoveredDevicesCount { get; set; }
        /// <summary>
        /// Remains null unless an Initialize overload supplies a list; null is passed through
        /// unchanged to the telemetry gate.
        /// </summary>
        internal List<string> TelemetryEnabledPrinterList { get; set; }

        /// <summary>
        /// This method used to set the print queue count included in the telemetry data
        /// </summary>
        public void SetPrintQueueCount(int printQueueCount)
        {
            // Stored only here; _RunSingleTest pushes it to TelemetryUtil just before collecting
            // diagnose telemetry, so it must be set before the test runs.
            this.SystemPrintQueueCount = printQueueCount;
        }

        /// <summary>
        /// This method used to set the discovered device count included in the telemetry data
        /// </summary>
        public void SetDiscoveredDeviceCount(int deviceCount)
        {
            // Like the queue count, this is copied into TelemetryUtil only when a single test is
            // allowed to send telemetry.
            this.DiscoveredDevicesCount = deviceCount;
        }

        /// <summary>
        /// This method used to set the installed HP Smart version
        /// </summary>
        public void SetHPSmartInstalledVersion(string hpSmartInstalledVer)
        {
            // Consumed by the smart driver download, install and upgrade paths. Calling the first
            // Initialize overload afterwards resets it to null.
            this.HPSmartInstalledVersion = hpSmartInstalledVer;
        }

        /// <summary>
        /// This method used to set the HP Smart stack type
        /// </summary>
        public void SetStackType(stackTypes stackType = stackTypes.Prod)
        {
            // The first Initialize overload resets this to Prod, so call it after Initialize to
            // keep a non-default stack.
            this.HPSmartAppStackType = stackType;
        }

        /// This method used to initialize the user application value to User OptIn value and app UUId to ProductInstanceId, to be included in the telemetry data
        public void Initialize(bool userOptInValue, string hpSmartAppDeployedUUID,
            int telemetrySendingFrequency = 1, List<string> telemetryEnabledPrinterList = null)
        {
            // This overload always clears the installed version and resets the stack type, which
            // undoes any earlier SetHPSmartInstalledVersion or SetStackType call. The
            // settings-object overload takes both values from its argument instead.
            this.HPSmartUserOptInValue = userOptInValue;
            this.HPSmartInstalledVersion = null;
            this.HPSmartAppStackType = stackTypes.Prod;
            this.TelemetrySendingFrequency = telemetrySendingFrequency;
            this.TelemetryEnabledPrinterList = telemetryEnabledPrinterList;

            // Written to a static on TelemetryUtil, so the instance id is global to the process
            // and the last Initialize call on any instance wins.
            TelemetryUtil.HPSmartAppInstanceId = hpSmartAppDeployedUUID;

            LoggerUtil.LogInfo(String.Format("HPSmartUserOptInValue = {0}", this.HPSmartUserOptInValue));
            LoggerUtil.LogInfo("HPSmartInstalledVersion = " + this.HPSmartInstalledVersion);
            LoggerUtil.LogInfo(String.Format("stackType = {0}", this.HPSmartAppStackType));
            LoggerUtil.LogInfo("HPSmartAppDeployedUUID = " + hpSmartAppDeployedUUID);
            LoggerUtil.LogInfo(String.Format("telemetrySendingFrequency = {0}", telemetrySendingFrequency));
            // The null-conditional yields null for a missing list, so the log shows an empty value
            // rather than throwing.
            LoggerUtil.LogInfo(String.Format("TelemetryEnabledPrinterList = {0}", this.TelemetryEnabledPrinterList?.Count));

            // A null or empty UUID is replaced by the fixed fallback id below, so TelemetryUtil
            // never keeps an empty instance id from this path.
            if (String.IsNullOrEmpty(hpSmartAppDeployedUUID))
            {
                TelemetryUtil.HPSmartAppInstanceId = "88888888-f467-4216-8f23-3b85ca0ea92d";
                LoggerUtil.LogInfo("New TelemetryUtil.HPSmartAppInstanceId = " + TelemetryUtil.HPSmartAppInstanceId);
            }
        }

        public void Initialize(PsdrConfigSettings psdrConfigSettings)
        {
            // A null settings object leaves every property and the static instance id unchanged,
            // and nothing is logged.
            if (psdrConfigSettings != null)
            {
                this.HPSmartUserOptInValue = psdrConfigSettings.userOptInValue;
                this.HPSmartInstalledVersion = psdrConfigSettings.hpSmartInstalledVersion;
                this.HPSmartAppStackType = psdrConfigSettings.hpSmartAppStackType;
                this.TelemetrySendingFrequency = psdrConfigSettings.telemetrySendingFrequency;
                this.TelemetryEnabledPrinterList = psdrConfigSettings.telemetryEnabledPrinterList;
                TelemetryUtil.HPSmartAppInstanceId = psdrConfigSettings.hpSmartAppDeployedUUID;

                LoggerUtil.LogInfo(String.Format("HPSmartUserOptInValue = {0}", this.HPSmartUserOptInValue));
                LoggerUtil.LogInfo("HPSmartInstalledVersion = " + this.HPSmartInstalledVersion);
                LoggerUtil.LogInfo(String.Format("HPSmartAppStackType = {0}", this.HPSmartAppStackType));
                LoggerUtil.LogInfo("HPSmartAppDeployedUUID = " + psdrConfigSettings.hpSmartAppDeployedUUID);
                LoggerUtil.LogInfo(String.Format("telemetrySendingFrequency = {0}", psdrConfigSettings.telemetrySendingFrequency));
                LoggerUtil.LogInfo(String.Format("TelemetryEnabledPrinterList = {0}", psdrConfigSettings.telemetryEnabledPrinterList?.Count));

                // Uses the same fixed fallback id as the other overload, applied after the
                // settings value has already been assigned.
                if(String.IsNullOrEmpty(psdrConfigSettings.hpSmartAppDeployedUUID))
                {
                    TelemetryUtil.HPSmartAppInstanceId = "88888888-f467-4216-8f23-3b85ca0ea92d";
                    LoggerUtil.LogInfo("New TelemetryUtil.HPSmartAppInstanceId = " + TelemetryUtil.HPSmartAppInstanceId);
                }
            }
        }

        /// This method used to ensure that the required PSDr Version is installed before starting PSDr diagnostics
        public bool CanRunDiagnostics()
        {
            // Instance method that only delegates; it reads no instance state.
            return PsdrServiceHelper.CanRunDiagnostics();
        }

        /// This method used to check the PSDr service running
        public static bool IsPsdrServiceRunning()
        {
            return PsdrServiceHelper.IsPsdrServiceRunning();
        }

        /// This method used to get PSDr version
        public static string GetVersion()
        {
            return PsdrServiceHelper.GetVersion();
        }

        /// Gets the installed version
        public static string GetNTServiceVersion()
        {
            return PsdrServiceHelper.GetNTServiceVersion();
        }

        /// <summary>
        /// This method used to Register a PSDr Monitor Service
        /// </summary>
        public PsdrRegisterMonitorResponse RegisterMonitorService()
        {

            LoggerUtil.LogEntry();
            PsdrRegisterMonitorResponse response=null;

            try
            {
                response = new PsdrRegisterMonitorResponse();
                MonitorServiceHelper.RegisterMonitorService(response);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return response;
        }

        /// <summary>
        /// This method is to Un-Register monitor service
        /// </summary>
        /// <param name="stopTheTask"> if stopTheTask is true PSDrMonitor app wil be killed </param>
        public PsdrUnregisterMonitorResponse UnregisterMonitorService(bool stopTheTask = true)
        {
            LoggerUtil.LogEntry();
            PsdrUnregisterMonitorResponse response = null;

            try
            {
                response = new PsdrUnregisterMonitorResponse();
                MonitorServiceHelper.UnregisterMonitorService(response, stopTheTask);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return response;
        }

        /// <summary>
        /// create a scheduled task or update No. of scheduled task calls with a new config
        /// </summary>
        /// <param name="taskArrayJson"></param>
        public List<PsdrCreateOrUpdateTaskResponse> CreateOrUpdateScheduledTask(string taskArrayJson)
        {
            LoggerUtil.LogEntry();
            List<PsdrCreateOrUpdateTaskResponse> response = null;

            try
            {
                response = MonitorServiceHelper.CreateOrUpdateScheduledTasks(taskArrayJson);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return response;
        }

        /// <summary>
        /// get the execution properties for a given task
        /// </summary>
        /// <param name="taskName"></param>
        public PsdrGetTaskPropertiesResponse GetTaskProperties(string taskName)
        {
            LoggerUtil.LogEntry();
            PsdrGetTaskPropertiesResponse response = null;

            try
            {
                response = new PsdrGetTaskPropertiesResponse();
                MonitorServiceHelper.GetTaskProperties(response, taskName);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return response;
        }

        /// This method used to Uninstall PSDr-monitor
        public void UnInstallNTServiceAndMonitor()
        {
            LoggerUtil.LogEntry();

            try
            {
                DeleteRoamQueue();

                UnregisterMonitorService();

                MonitorServiceHelper.UnInstallNTServiceAndMonitor(new PsdrUnregisterMonitorResponse ());
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
        }

        /// This method used to Start the PSDr Service
        public StartPSDrNTServiceResult StartPSDrNTService()
        {
            // The character argument is passed to the logger with the entry and exit calls; other
            // methods pass '#', '-', '*' or nothing.
            LoggerUtil.LogEntry(' ');
            StartPSDrNTServiceResult result = StartPSDrNTServiceResult.FailedInternalError;
            // Holding the shared lock stops two callers from starting the service at the same
            // time. The initial FailedInternalError value is always overwritten inside the lock.
            lock (lockObj)
            {
                result = PsdrServiceHelper.StartPSDrNTServiceInElevatedMode();
                // Telemetry is collected only on failure, with the failing result code and the
                // current opt-in flag.
                if (result != StartPSDrNTServiceResult.Success)
                {
                    TelemetryUtil.CollectNTServiceTelemetry(result, HPSmartUserOptInValue);
                }
            }
                LoggerUtil.LogExit(String.Format("Result = {0}", result));
            return result;
        }
        /// <summary>
        /// This method ensure Spooler service running
        /// </summary>
        public Boolean EnsureSpoolerRunning()
        {
            // The spooler's Win32 exit code returned through the out parameter is discarded;
            // callers get only the running state.
            LoggerUtil.LogEntry(' ');
            ulong win32ExitCode;
            // True when the spooler was running or has been started.
            bool isSpoolerRunning = ServiceUtil.EnsureSpoolerRunning(out win32ExitCode);
            LoggerUtil.LogExit(' ');
            return isSpoolerRunning;
        }

        /// <summary>
        /// This method to set default printer
        /// </summary>
        public bool SetDefaultPrintQueue(string printQueueName)
        {
            LoggerUtil.LogEntry(' ');
            bool defaultPrintQueue = false;

            // Returns false without taking the lock when the service cannot be brought up elevated
            // or the name is null or empty.
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode() || String.IsNullOrEmpty(printQueueName))
            {
                return defaultPrintQueue;
            }
            lock (lockObj)
            {
                // Only AggregateException is caught here; any other exception from
                // SetDefaultPrinter leaves the method and releases the lock.
                try
                {
                    defaultPrintQueue = PrintUtil.SetDefaultPrinter(printQueueName);
                }
                catch (AggregateException ae)
                {
                    LoggerUtil.LogException(ae);
                }
            }
            LoggerUtil.LogExit(' ');

            return defaultPrintQueue;
        }

        /// <summary>
        /// This method used to get installed print queue
        /// </summary>
        public static List<string> GetInstalledPrintQueues()
        {
            // Returns null, not an empty list, when the helper throws; the exit log then shows an
            // empty count.
            LoggerUtil.LogEntry(' ');

            List<string> printQueueList = null;

            try
            {
                printQueueList = PrintQueueHelper.GetInstalledPrintQueues();
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit(string.Format("printQueueListCount={0}", printQueueList?.Count));
            return printQueueList;
        }

        /// <summary>
        /// This API returns the list of SystemPrintQueue objects for installed queues
        /// </summary>
        public static List<SystemPrintQueue> GetInstalledSystemPrintQueues(bool includeStandaradOSPrintQueues = true)
        {
            LoggerUtil.LogEntry(' ');

            List<SystemPrintQueue> systemPrintqueueList = null;

            try
            {
                // Passing false asks the helper to leave out the standard OS queues; a failure
                // returns null.
                systemPrintqueueList = PrintQueueHelper.GetSystemPrintQueueList(includeStandaradOSPrintQueues);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit(string.Format("printQueueListCount={0}", systemPrintqueueList?.Count));

            return systemPrintqueueList;
        }

        /// <summary>
        /// This method to discover printers from the Network
        /// </summary>
        public List<HPDevice> DiscoverOnlinePrinters()
        {
            LoggerUtil.LogEntry();

            List<HPDevice> printerList = null;

            try
            {
                // Returns null when discovery throws; an empty result from the helper is passed
                // back unchanged.
                printerList = DeviceHelper.DiscoverAllOnlinePrinters();
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit();
            return printerList;
        }

        /// This method used to do ICC status check
        public void PerformICCStatusCheck(String ipAddress, String queueName = "", String modelName = "")
        {
            LoggerUtil.LogEntry(' ');
            // The response starts as not applicable with a success code, so a path that never sets
            // these fields still reports them.
            var iccResponse = new ICCStatusResponse();
            var timer = PsdrServiceHelper.StartTimer();
            iccResponse.iccStatus = IccStatus.notApplicable.ToString();
            iccResponse.apiResultCode = ICCResponseCode.Success.ToString();

            try
            {
                iccResponse.printerModelName = IccCheckHelper.ModelNameValidation(queueName, modelName);

                bool iccUriSupported = IccCheckHelper.IsICCUriSupported(ipAddress);

                // Only a supported URI leads to the real check; otherwise the fields are set to
                // not applicable and success, and no check runs.
                if (iccUriSupported)
                {
                    iccResponse.isIccSupport = iccUriSupported.ToString().ToLower();
                    IccCheckHelper.PerformICCCheck(iccResponse, ipAddress, queueName);
                }
                else
                {
                    iccResponse.isIccSupport = "false";
                    iccResponse.failureReason = IccStatus.notApplicable.ToString();
                    iccResponse.iccStatus = IccStatus.notApplicable.ToString();
                    iccResponse.apiResultCode = ICCResponseCode.Success.ToString();

                    LoggerUtil.LogInfo("IsICCUriSupported false");
                }

            }
            catch (Exception ex)
            {
                // A failure is reported inside the response and not thrown. ToString("X") prints
                // the HResult as two's-complement hex, so an HResult of -1 shows as "[FFFFFFFF]".
                iccResponse.apiResultCode = ICCResponseCode.FailedInternalError.ToString();
                iccResponse.iccStatus = IccStatus.failedOther.ToString();
                iccResponse.apiFailureErrorContext = "ERROR:[" + ex.HResult.ToString("X") + "][" + ex.Message + "]";

                LoggerUtil.LogException(ex);
            }
            finally
            {
                // Runs on every path, success or failure, so each call sends one
                // internet-connectivity telemetry record with the elapsed time.
                iccResponse.apiTimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(timer);
                TelemetryUtil.CollectAndSendTelemetryDataForInternetConnectivityCheck(iccResponse, queueName, ipAddress);

                iccResponse = null;
                LoggerUtil.LogExit('#');
            }
        }

        /// This method used to run PSDr tests
        public PsdrTestResponse RunSingleTest(PsdrTestRequest request)
        {
            // The test runs first; the connectivity check below is attempted only afterwards, and
            // any exception it throws is logged without changing the returned response.
            var response = _RunSingleTest(request);
            try
            {
                // All three conditions must hold: the queue is not a roam queue, TelemetryUtil
                // reports that diagnosis finished for the current queue, and the ICC helper says
                // the check is due for this queue under the current opt-in. A response without
                // diagnostics data throws here and ends up in the catch.
                if (!response.diagnosticsData.PrintQueueData.IsRoamQueue &&
                        TelemetryUtil.IsDiagnoseCompletedForCurrentQueue() &&
                        IccCheckHelper.IsReadyToPerformICCCheck(response.diagnosticsData.PrintQueueData.QueueName, HPSmartUserOptInValue))
                {
                    PerformICCStatusCheck(response.diagnosticsData.PrintQueueData.IpAddress, response.diagnosticsData.PrintQueueData.QueueName, response.diagnosticsData.PrintQueueData.ModelName);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            return response;
        }

        /// <summary>
        /// This method used to run cloud triggered auto printer self help
        /// cover fix scenarios like clear jobs for spooler stuck, printer offline/error/disabled, printer disabled default print queue missing, etc.
        /// </summary>
        public IList<PsdrTestResponse> PerformCloudTriggeredSelfHealing(string predifixPayload)
        {
            // The payload is only logged; it does not affect which tests run.
            LoggerUtil.LogEntry("Type=" + predifixPayload);
            PsdrGroupTestRequest groupRequest = new PsdrGroupTestRequest();
            //we want to run all diagnosis but the diagnostics is not applicable to MS OS default queue
            //therefore assigned a random not existing PrintQueueName to trick all Diagnostics tests to run and similar work for SerialNumber
            groupRequest.PrintQueueName = "Invalid_Print_Queue";
            // Id All with a null IdList asks the group run for every test rather than a chosen
            // subset.
            groupRequest.Id = GroupTestId.All;
            groupRequest.IdList = null;
            return RunMultipleTests(groupRequest);
        }

        /// <summary>
        /// This method used to collect group of telemetries by passing request
        /// data should not contain SerialNumber and PrintQueueName together,
        /// Either SerialNumber or PrintQueueName
        /// </summary>
        /// <param name="groupRequest"></param>
        public IList<PsdrTestResponse> RunMultipleTests(PsdrGroupTestRequest groupRequest)
        {
            // groupRequest must be non-null, because it is dereferenced in the entry log before
            // the try block.
            LoggerUtil.LogEntry(String.Format("Id={0}, QueueName={1}, SerialNumber={2}, Type={3}", groupRequest.Id, groupRequest.PrintQueueName, groupRequest.SerialNumber, groupRequest.Type), '#');
            IList<PsdrTestResponse> groupPsdrTelemetryResponse = null;
            try
            {
                //Run all the tests
                groupPsdrTelemetryResponse = DiagnosticsHelper.RunMultipleTests(groupRequest);

                //Collect all the telemetries and send it as a batch
                TelemetryUtil.CollectDiagnoseTelemetry(groupPsdrTelemetryResponse, HPSmartUserOptInValue);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit('#');
            return groupPsdrTelemetryResponse;
        }

        /// <summary>
        /// Runs one diagnostic without the ICC follow-up. It never throws: any exception becomes a
        /// fresh response marked failed with the error context.
        /// </summary>
        private PsdrTestResponse _RunSingleTest(PsdrTestRequest request)
        {
            LoggerUtil.LogEntry(String.Format("UserOptin = {0}", this.HPSmartUserOptInValue), '#');
            // Clears a static retry flag at the start of each test, so a retry recorded by an
            // earlier run does not carry into this one.
            DeviceUtil.IsDevNodeRetryDone = false;
            PsdrTestResponse response = null;

            try
            {
                // Standard OS queues skip diagnostics completely and get a response that carries
                // only an explanatory message.
                if (!PrintQueueHelper.IsStandardOSPrintQueue(request.PrintQueueName))
                {
                    //Right now only to resolve local Desktop's DB to get IP/SN from queue name for Serial number input
                    if (String.IsNullOrWhiteSpace(request.PrintQueueName) && !(String.IsNullOrWhiteSpace(request.SerialNumber)))
                    {
                        String QueueName; 
                        QueueNameMapHelper.RetrievePrintQueueNamefromSerialNumber(request.SerialNumber, out QueueName);
                        request.PrintQueueName = QueueName;
                    }

                    response = DiagnosticsHelper.RunDiagnostics(request);

                    // Appends the queue-selection info to any existing message with a colon, so
                    // "Offline" plus "auto" becomes "Offline:auto"; with an empty message the info
                    // is used alone.
                    if(!String.IsNullOrEmpty(request.TelemetryQueueSeletionInfo))
                    {
                        if(String.IsNullOrEmpty(response.DiagnoseInfo.Message))
                        {
                            response.DiagnoseInfo.Message = request.TelemetryQueueSeletionInfo;
                        }
                        else
                        {
                            response.DiagnoseInfo.Message = response.DiagnoseInfo.Message + ":" + request.TelemetryQueueSeletionInfo;
                        }
                    }                    


                    // The counts are copied into TelemetryUtil only when sending is allowed, and
                    // right before collection, so the record carries the values set most recently
                    // through the two setters.
                    if (TelemetryUtil.IsTelemetrySendingAllowed(response, TelemetryEnabledPrinterList, HPSmartUserOptInValue, TelemetrySendingFrequency))
                    {
                        TelemetryUtil.SetPrintQueueCount(SystemPrintQueueCount);
                        TelemetryUtil.SetDiscoveredDevicesCount(DiscoveredDevicesCount);
                        TelemetryUtil.CollectDiagnoseTelemetry(response, HPSmartUserOptInValue);
                    }
                }
                else
                {
                    // Built from request.Id alone; nothing from the diagnostics helper is
                    // included.
                    response = new PsdrTestResponse(request.Id);
                    response.DiagnoseInfo.Message = "Diagnostics is not suported for this print queue";
                }
            }
            catch (Exception ex)
            {
                response = new PsdrTestResponse(request.Id);
                response?.SetDiagnoseFailed(LoggerUtil.AddErrorContext(ex));
            }

            LoggerUtil.LogExit('#');
            return response;
        }
       
        /// This method used to PerformPrinterFirmwareUpgrade.
        public FWUpdate PerformPrinterFirmwareUpgrade(String printQueueName, String fwUpgradeFile)
        {
            LoggerUtil.LogInfo("Print Queue :" + printQueueName + ", fwUpgradeFile:" + fwUpgradeFile);
            FWUpdate fwUpdate = FWUpdate.Failed_Other;

            LoggerUtil.LogExit(String.Format("Update Status = {0}", fwUpdate));
            return fwUpdate;
        }

        /// <summary>
        /// This method used to InstallPrinterDevice
        /// </summary>
        /// <param name="request"></param>
        public PsdrInstallPrinterResponse InstallPrinterDevice(PsdrInstallRequest request)
        {
            // The request must be non-null, since it is read before the try and again after it.
            LoggerUtil.LogEntry(String.Format("IP={0}, UUID={1}, Timeout={2}", request.IpAddress, request.UUId, request.DiscoveryTimeout), '#');
            PsdrInstallPrinterResponse psdrInstallResponse = null;

            try
            {
                psdrInstallResponse = new PsdrInstallPrinterResponse();
                Stopwatch timer = PsdrServiceHelper.StartTimer();
                // The helper fills the response in place; the elapsed time is measured around this
                // call only.
                InstallDeviceHelper.InstallPrinterDevice(request, psdrInstallResponse);
                psdrInstallResponse.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(timer);

                //Update both APITimeElapsed and the whole install printer API's time elapsed are the same to telemetry metric.
                //update both in install printer response.
                if (psdrInstallResponse != null && psdrInstallResponse.TimeElapsed.Contains("_"))
                {
                    String apiTimeElapsed = psdrInstallResponse.TimeElapsed.Substring(psdrInstallResponse.TimeElapsed.IndexOf("_") + 1);
                    psdrInstallResponse.TelemetryDriverData.installDriverAPITimeElapsed = Convert.ToInt32(apiTimeElapsed);
                }
                LoggerUtil.LogInfo(String.Format("Result:{0}, TimeElapsed:{1}, Message:{2}", psdrInstallResponse.Result, psdrInstallResponse.TimeElapsed, psdrInstallResponse.Message));
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                // Folds the exception into the response, so the caller and the telemetry call
                // below see the failure instead of an exception.
                psdrInstallResponse?.UpdateResponse(ex);
            }

            // Telemetry is collected on both success and failure, tagged with the device-install
            // queue label.
            TelemetryUtil.CollectTelemetryDataForInstallation(psdrInstallResponse, "MS Queue", HPSmartUserOptInValue);

            LoggerUtil.LogExit('#');
            //store last installed N queue Model Name
            LastInstalledNQueueModelName = psdrInstallResponse.TelemetryDriverData.ModelName;
            LastInstalledNQueueUUID = request.UUId;
            LastInstalledNQueueIPAddress = psdrInstallResponse.TelemetryDriverData.ipAddress;
            return psdrInstallResponse;
        }

        /// <summary>
        /// This method used to InstallSmartDriver
        /// </summary>
        /// <param name="driverPackageInfo"></param>
        public PsdrInstallPrinterResponse InstallSmartDriver(SmartDriverPackageInfo driverPackageInfo = null)
        {
            LoggerUtil.LogEntry('#');
            PsdrInstallPrinterResponse psdrInstallResponse = null;

            try
            {
                psdrInstallResponse = new PsdrInstallPrinterResponse();
                Stopwatch timer = PsdrServiceHelper.StartTimer();
                // The installed version and the stack-based download info must be pushed to
                // SmartDriverUtil before the install helper runs, because the helper reads them
                // from there.
                SmartDriverUtil.SetSmartDriverInstalledVersion(HPSmartInstalledVersion);
                SmartDriverUtil.SetSmartDriverDownloadInfoFromHPSmart(HPSmartAppStackType);
                SmartDriverHelper.InstallSmartDriver(psdrInstallResponse, driverPackageInfo);
                psdrInstallResponse.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(timer);

                //Update both APITimeElapsed and the whole install printer API's time elapsed are the same to telemetry metric.
                //update both in install printer response.
                if (psdrInstallResponse != null && psdrInstallResponse.TimeElapsed.Contains("_"))
                {
                    String apiTimeElapsed = psdrInstallResponse.TimeElapsed.Substring(psdrInstallResponse.TimeElapsed.IndexOf("_") + 1);
                    psdrInstallResponse.TelemetryDriverData.installDriverAPITimeElapsed = Convert.ToInt32(apiTimeElapsed);
                }

                LoggerUtil.LogInfo(String.Format("Result:{0}, TimeElapsed:{1}, Message:{2}", psdrInstallResponse.Result, psdrInstallResponse.TimeElapsed, psdrInstallResponse.Message));
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            finally
            {
                // Runs even when the install threw, so telemetry is always collected when a
                // response object exists.
                if (psdrInstallResponse != null)
                {
                    psdrInstallResponse.TelemetryDriverData.printQueueType = "Roam Queue";

                    // The two flags passed here are true/false, the reverse of the false/true pair
                    // used by UpgradeSmartDriver.
                    TelemetryUtil.UpdateTelemetryDataForSmartDriverInstallation(psdrInstallResponse, true, false);
                    // Each saved value from the last device install replaces the matching
                    // telemetry field only when it is non-empty. If no device install happened in
                    // this process, the helper-filled values stay.
                    if (!String.IsNullOrEmpty(LastInstalledNQueueModelName))
                    {
                        psdrInstallResponse.TelemetryDriverData.ModelName = LastInstalledNQueueModelName;
                    }
                    if (!String.IsNullOrEmpty(LastInstalledNQueueUUID))
                    {
                        psdrInstallResponse.TelemetryDriverData.uuid = LastInstalledNQueueUUID;
                    }
                    if (!String.IsNullOrEmpty(LastInstalledNQueueIPAddress))
                    {
                        psdrInstallResponse.TelemetryDriverData.ipAddress = LastInstalledNQueueIPAddress;
                    }

                    TelemetryUtil.CollectTelemetryDataForInstallation(psdrInstallResponse, "Roam Queue", HPSmartUserOptInValue);
                }

                LoggerUtil.LogExit('#');
            }

            return psdrInstallResponse;
        }

        /// <summary>
        ///  This method used to Download Latest Smart Driver
        /// </summary>
        /// <param name="checkRoamQueueExistsBeforeDownload"></param>
        public PsdrDownloadSmartDriverResponse DownloadSmartDriver(Boolean checkRoamQueueExistsBeforeDownload = true)
        {
            LoggerUtil.LogEntry('#');
            PsdrDownloadSmartDriverResponse psdrDownloadResponse = null;

            // These two calls sit outside the try, so an exception from them reaches the caller
            // instead of being folded into a response.
            SmartDriverUtil.SetSmartDriverInstalledVersion(HPSmartInstalledVersion);
            SmartDriverUtil.SetSmartDriverDownloadInfoFromHPSmart(HPSmartAppStackType);
            try
            {
                psdrDownloadResponse = new PsdrDownloadSmartDriverResponse();
                Stopwatch timer = PsdrServiceHelper.StartTimer();
                SmartDriverHelper.DownloadSmartDriver(psdrDownloadResponse, checkRoamQueueExistsBeforeDownload);
                psdrDownloadResponse.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(timer);

                LoggerUtil.LogInfo(String.Format("Result:{0}, TimeElapsed:{1}, Message:{2}", psdrDownloadResponse.Result, psdrDownloadResponse.TimeElapsed, psdrDownloadResponse.Message));
            }
            catch (Exception ex)
            {
                // No telemetry is sent from this method, and the exception is not logged; it is
                // only recorded on the response.
                psdrDownloadResponse?.UpdateResponse(ex);
            }

            LoggerUtil.LogExit('#');
            return psdrDownloadResponse;
        }

        /// <summary>
        /// This method used to Download Latest Smart Driver Package Info
        /// </summary>
        public SmartDriverPackageInfo DownloadSmartDriverPackageInfo ()
        {
            LoggerUtil.LogEntry(' ');
            SmartDriverPackageInfo smartdriverPackageinfo = null;
            try
            {
                // Null is returned when downloading or parsing throws.
                smartdriverPackageinfo = SmartDriverUtil.DownloadAndParseSmartDriverPackageInfoXml();
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit(' ');
            return smartdriverPackageinfo;
        }

        /// <summary>
        /// This method used to upgrade smart driver
        /// </summary>
        public PsdrInstallPrinterResponse UpgradeSmartDriver()
        {
            LoggerUtil.LogEntry(' ');
            // Created before the try, so the finally block always has a response to inspect.
            PsdrInstallPrinterResponse psdrInstallResponse = new PsdrInstallPrinterResponse ();

            try
            {
                Stopwatch timer = PsdrServiceHelper.StartTimer();
                SmartDriverUtil.SetSmartDriverInstalledVersion(HPSmartInstalledVersion);
                SmartDriverUtil.SetSmartDriverDownloadInfoFromHPSmart(HPSmartAppStackType);
                // The installed version is passed to the upgrade helper as well as to
                // SmartDriverUtil.
                SmartDriverHelper.UpgradeSmartDriver(psdrInstallResponse, HPSmartInstalledVersion);
                psdrInstallResponse.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(timer);

                //Update both APITimeElapsed and the whole install printer API's time elapsed are the same to telemetry metric.
                //update both in install printer response.
                if (psdrInstallResponse != null && psdrInstallResponse.TimeElapsed.Contains("_"))
                {
                    String apiTimeElapsed = psdrInstallResponse.TimeElapsed.Substring(psdrInstallResponse.TimeElapsed.IndexOf("_") + 1);
                    psdrInstallResponse.TelemetryDriverData.updateDriverAPITimeElapsed = Convert.ToInt32(apiTimeElapsed);
                }

                LoggerUtil.LogInfo(String.Format("Result:{0}, TimeElapsed:{1}, Message:{2}", psdrInstallResponse.Result, psdrInstallResponse.TimeElapsed, psdrInstallResponse.Message));
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            finally
            {
                // No telemetry is sent when no update was available, to record only actual upgrade
                // attempts and failures.
                if (psdrInstallResponse != null && psdrInstallResponse.Result != PsdrInstallResult.NoUpdateAvailable)
                {

                    psdrInstallResponse.TelemetryDriverData.printQueueType = "Roam Queue";
                    TelemetryUtil.UpdateTelemetryDataForSmartDriverInstallation(psdrInstallResponse, false, true);
                    TelemetryUtil.CollectTelemetryDataForInstallation(psdrInstallResponse, "Roam Queue", HPSmartUserOptInValue);
                }
            }

            LoggerUtil.LogExit(' ');
            return psdrInstallResponse;
        }

        /// This method used to check the roamQueue exists
        public Boolean IsRoamQueueInstalled()
        {
            // Overload that drops the found queue name and returns only whether a roam queue
            // exists.
            LoggerUtil.LogEntry(' ');

            String roamQueueName;
            Boolean isRoamQueueInstalled = PrintQueueHelper.IsRoamQueueInstalled(out roamQueueName);

            LoggerUtil.LogExit(' ');
            return isRoamQueueInstalled;
        }

        /// This method used to IsRoamQueueInstalled
        public Boolean IsRoamQueueInstalled(out String roamQueueName)
        {
            LoggerUtil.LogEntry(' ');

            Boolean isRoamQueueInstalled = PrintQueueHelper.IsRoamQueueInstalled(out roamQueueName);

            LoggerUtil.LogExit(' ');
            return isRoamQueueInstalled;
        }

        /// <summary>
        /// This method used to check IsRoamQueueInstalled
        /// </summary>
        /// <param name="roamQueueName"></param>
        /// <param name="driverVersion"></param>
        public Boolean IsRoamQueueInstalled(out String roamQueueName, out String driverVersion)
        {
            // Both out values start as empty strings, so the caller gets defined values even if
            // the helper throws.
            LoggerUtil.LogEntry(' ');
            Boolean isRoamQueueInstalled = false;
            driverVersion = "";
            roamQueueName = "";

            try
            {
                isRoamQueueInstalled = PrintQueueHelper.IsRoamQueueInstalled(out roamQueueName);
                // The driver version is looked up only when a roam queue exists and has a
                // non-empty name; otherwise it stays "".
                if (isRoamQueueInstalled && !(String.IsNullOrEmpty(roamQueueName)))
                {
                    driverVersion = PrintUtil.GetPrinterDriverVersion(roamQueueName);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit(' ');
            return isRoamQueueInstalled;
        }


        /// <summary>
        /// This method used to IsRoamQueueInstalledAndSetAsDefault
        /// </summary>
        public PsdrBoolResult IsRoamQueueInstalledAndSetAsDefault()
        {
            LoggerUtil.LogEntry(' ');
            PsdrBoolResult result = PsdrBoolResult.Unknown;
            try
            {
                // Keeps scanning the whole list, so the last queue marked default decides the
                // result. If no queue is default, or listing throws, the result is Unknown.
                foreach (var queue in PrintQueueHelper.GetSystemPrintQueueList())
                {
                    if(queue.IsDefault)
                    {
                        if (queue.IsRoamQueue)
                        {
                            result = PsdrBoolResult.True;                          
                        }
                        else
                        {
                            result = PsdrBoolResult.False;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogExit(' ');
            return result;
        }

        public PsdrBoolResult SetRoamQueueAsDefault()
        {
            LoggerUtil.LogEntry(' ');
            PsdrBoolResult result = PsdrBoolResult.Unknown;
            try
            {
                // SetDefaultPrinter is called for each roam queue found, and the last call decides
                // the result. With no roam queue the result stays Unknown.
                foreach (var queue in PrintQueueHelper.GetSystemPrintQueueList())
                {
                    if (queue.IsRoamQueue)
                    {
                        result = PrintUtil.SetDefaultPrinter(queue.Name) ? PsdrBoolResult.True : PsdrBoolResult.False;
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogExit(' ');
            return result;
        }

        /// <summary>
        /// This method used to DeleteRoamQueue
        /// </summary>
        public Boolean DeleteRoamQueue()
        {
            LoggerUtil.LogEntry(' ');
            // The initial true is always replaced by the helper's result. An exception from the
            // helper is not caught here.
            Boolean deleteRoamQueue = true;
            
            lock (lockObj)
            {
                deleteRoamQueue = PrintQueueHelper.DeleteRoamQueue();
            }

            LoggerUtil.LogExit(' ');
            return deleteRoamQueue;
        }

        /// <summary>
        /// This method used to DeletePrintQueue
        /// </summary>
        public Boolean DeletePrintQueue(String printQueueName)
        {
            LoggerUtil.LogEntry(' ');
            Boolean deleted = false;

            // Unlike DeleteRoamQueue, this requires the service to be running elevated and a
            // non-empty name, and it returns false early without telemetry.
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode() || String.IsNullOrEmpty(printQueueName))
            {
                return deleted;
            }

            lock (lockObj)
            {
                try
                {
                    deleted = PrintUtil.DeletePrinter(printQueueName);
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }

            // Deletion telemetry is sent whenever the guard passed, even if the delete returned
            // false or threw.
            TelemetryUtil.CollectTelemetryDataForDeletion(printQueueName, HPSmartUserOptInValue);
            LoggerUtil.LogExit(' ');
            return deleted;
        }

        /// <summary>
        /// This method used to Read Wifi-NetworkCategory
        /// </summary>
        public PsdrGetNwCategoryResponse GetWifiNetworkCategory()
        {
            LoggerUtil.LogEntry();
            PsdrGetNwCategoryResponse getNwCategoryResponse = null;

            try
            {
                getNwCategoryResponse = new PsdrGetNwCategoryResponse();
                WifiHelper.GetWifiNetworkCategory(getNwCategoryResponse);
            }
            catch (Exception ex)
            {
                // The exception is recorded on the response; the response is null only if its own
                // constructor threw.
                getNwCategoryResponse?.UpdateNwCategoryResponse(ex);
            }

            LoggerUtil.LogExit();
            return getNwCategoryResponse;
        }

        /// <summary>
        /// This method used to Set Wifi-NetworkCategory
        /// </summary>
        public PsdrSetNwCategoryResponse SetWifiNetworkCategory(PsdrWifiNetworkCategory category)
        {
            LoggerUtil.LogEntry(String.Format("Category={0}", category), '*');
            PsdrSetNwCategoryResponse setNwCategoryResponse = null;

            try
            {
                setNwCategoryResponse = new PsdrSetNwCategoryResponse();
                // The requested category goes to the helper, which fills the response in place.
                WifiHelper.SetWifiNetworkCategory(category, setNwCategoryResponse);
            }
            catch (Exception ex)
            {
                setNwCategoryResponse?.UpdateNwCategoryResponse(ex);
            }

            LoggerUtil.LogExit();
            return setNwCategoryResponse;
        }

        /// <summary>
        /// This method used to get wifi passphrase
        /// </summary>
        public PsdrGetWiFiPassphraseResponse GetWirelessPassphrase()
        {
        LoggerUtil.LogEntry('-');
        PsdrGetWiFiPassphraseResponse psdrGetWiFiPassphraseResponse = null;
        try
        {
            psdrGetWiFiPassphraseResponse = new PsdrGetWiFiPassphraseResponse();
            // The helper writes its result into the response passed to it.
            WifiHelper.GetWirelessPassphrase(psdrGetWiFiPassphraseResponse);
        }
        catch (Exception ex)
        {
            psdrGetWiFiPassphraseResponse.UpdateResponse(ex);
        }

        LoggerUtil.LogExit('-');
        return psdrGetWiFiPassphraseResponse;

        }

        /// <summary>
        /// This method used to InstallSmartDriverDeviceMetadataPackage
        /// </summary>
        public PsdrInstallDXPResponse InstallSmartDriverDeviceMetadataPackage()
        {
            LoggerUtil.LogEntry('#');
            PsdrInstallDXPResponse psdrInstallResponse = new PsdrInstallDXPResponse();

            try
            {
                Stopwatch timer = PsdrServiceHelper.StartTimer();
                // Telemetry is collected only when install and timing both finish without
                // throwing; on an exception the response carries the error and no telemetry is
                // sent.
                SmartDriverHelper.InstallSmartDriverDeviceMetadataPackage(psdrInstallResponse);
                psdrInstallResponse.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(timer);
                TelemetryUtil.CollectTelemetryDataForInstallMetaData(psdrInstallResponse, HPSmartUserOptInValue);
                LoggerUtil.LogInfo(String.Format("Result:{0}, TimeElapsed:{1}, Message:{2}", psdrInstallResponse.Result, psdrInstallResponse.TimeElapsed, psdrInstallResponse.Message));
            }
            catch (Exception ex)
            {
                psdrInstallResponse?.UpdateResponse(ex);
            }

            LoggerUtil.LogExit('#');
            return psdrInstallResponse;
        }

        /// <summary>
        /// This method used to Set User Type in Registry
        /// </summary>
        public Boolean SetUserType(UserType userType)
        {
            LoggerUtil.LogEntry(' ');
            Boolean result = false;

            // Returns false before taking the lock if the service cannot run elevated.
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                return result;
            }

            // Registry writes share the same lock as the other mutating operations.
            lock(lockObj)
            {
                result = RegistryHelper.SetUserTypeRegistryValue(userType);
            }

            LoggerUtil.LogExit(' ');
            return result;
        }

        /// <summary>
        /// This method used to Get User Type in Registry
        /// </summary>
        public PsdrUserTypeResponse GetUserType()
        {
            LoggerUtil.LogEntry(' ');
            PsdrUserTypeResponse userTypeResponse = new PsdrUserTypeResponse();

            // Instead of throwing, reports a not-running result on the response and returns before
            // taking the lock.
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                userTypeResponse.UpdateResponse(PsdrGetUserTypeResult.PSDrServiceNotRunning);
                return userTypeResponse;
            }

            lock (lockObj)
            {
                RegistryHelper.GetUserTypeRegistryValue(userTypeResponse);
            }

            LoggerUtil.LogExit(' ');
            return userTypeResponse;
        }
        /// <summary>
        /// This method used to IsAppInstalled
        /// </summary>
        public PsdrBoolResult IsAppInstalled(String appFamilyName)
        {
            LoggerUtil.LogEntry(' ');
            PsdrBoolResult result = PsdrBoolResult.Unknown;

            try
            {
                // An exception from the helper leaves the result as Unknown.
                result = MonitorServiceHelper.IsAppInstalled(appFamilyName);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit(String.Format("IsInstalled = {0}", result));
            return result;
        }

        /// <summary>
        /// This method used to DownloadFile
        /// </summary>
        public static String DownloadFile(String Url)
        {
            String filePath = "";
            try
            {
                LoggerUtil.LogInfo("++++++++++++++ Reading Monitor config file from SOAR");
                // Returns an empty string when the download throws; callers should check for ""
                // before using the path.
                filePath = SmartDriverUtil.DownloadFile(Url);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);

            }
            return filePath;
        }
        #region IPAddress

        /// This method to get printers IPv6 address
        public String GetIPV6AddressFromLEDM(String ipv4Address)
        {
            LoggerUtil.LogExit("ipv4Address = " + ipv4Address);
            String printerIpV6Address = "";

            try
            {
                // Returns "" when the lookup throws, while the IPv4 lookup below returns null on
                // failure.
                printerIpV6Address = TelemetryUtil.GetIPV6Address(ipv4Address);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit("printerIpv6Address = " + printerIpV6Address);
            return printerIpV6Address;
        }

        /// This method to get printers IPv4 address
        public String GetIPV4AddressFromLEDM(String ipv6Address)
        {
            LoggerUtil.LogExit("ipv6Address = " + ipv6Address);
            String printerIpv4Address = null;
            try
            {
                // Drops any zone index after '%' and wraps the address in brackets for use as a
                // host, so "fe80::1%12" becomes "[fe80::1]". A null argument throws here and the
                // method returns null.
                if (ipv6Address.Contains("%"))
                {
                    ipv6Address = ipv6Address.Split('%')[0];
                }

                if (!(ipv6Address.Contains("[")))
                {
                    ipv6Address = "[" + ipv6Address + "]";
                }

                XmlUtil.GetIPAddressesFromLEDM(ipv6Address).ForEach((ip) =>
                {
                    if (ip.Contains("."))
                    {
                        String[] ipQuadruplet = ip.Split('.');
                        if (ipQuadruplet.Length == 4)
                        {
                            printerIpv4Address = ip;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit("printerIpv4Address = " + printerIpv4Address);
            return printerIpv4Address;
        }

        #endregion
        #region Verbose logging feature

        // This method is added to Enable verbose logging
        public static void EnableVerbosity(Boolean enableVerbosity = false)
        {
            // Static and process-wide. Calling the method without an argument turns verbose
            // logging off.
            LoggerUtil.VerboseEnabled = enableVerbosity;
        }
        #endregion
    }
}
