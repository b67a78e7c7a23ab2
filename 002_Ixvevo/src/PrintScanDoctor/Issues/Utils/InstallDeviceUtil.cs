/*
 * Installs a network printer through PsdrHelper, confirms that Windows created its print queue,
 * and can then push a better driver onto that queue. InstallPrinter drives the main path: it
 * starts the required services, runs the asynchronous install synchronously, then polls the
 * installed queues until a matching one appears. The queueName field is the shared state: the
 * constructor sets it, InstallPrinter and the polling step may replace it, and the driver methods
 * read it. So TriggerDriverUpdate, IsClassDriverAssignedToQueue and the later registry reads in
 * TriggerDriverUpdateOnQueueCreationFailure act on the queue that the install settled on. The
 * serial-number methods look up printer details through the same discovery services and return
 * null when the lookup fails.
 */
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    class InstallDeviceUtil
    {
        /// <summary>
        /// Set by the constructor, overwritten by InstallPrinter and by CheckPrintQueueExistsAsync
        /// when a WSD queue matches, and read by the driver-check and driver-update methods.
        /// </summary>
        string queueName;
        /// <summary>
        /// Set only when InstallPrinter confirms the queue: true when a Class driver is assigned to
        /// it; otherwise it stays false.
        /// </summary>
        internal Boolean driverUpgradeNeeded;

        public InstallDeviceUtil (string printQueueName)
        {
            queueName = printQueueName;
            driverUpgradeNeeded = false;
        }

        /// <summary>
        /// Both discovery entry points call this before talking to PsdrHelper: InstallPrinter and
        /// GetPrinterInstanceDetailsBasedOnSerialNumber.
        /// </summary>
        private void EnsureWindowsUpdateServicesAreRunning() //fdPHost, FDResPub, wuauserv
        {
            //In Windows10 or later Enhancement to print install reliability, below 3 steps needed for autoinstall printers to work properly and consistently.
            ServiceUtil.EnsureServiceisRunning("fdPHost");   // Function Discovery Provider Host service
            ServiceUtil.EnsureServiceisRunning("FDResPub");  // Function Discovery Resource Publication service
            ServiceUtil.EnsureServiceisRunning("wuauserv");  // For automatic driver component install. Windows Update service.
        }

        public void InstallPrinter(string ipAddress, string UUId, uint discoveryTimeout, PsdrInstallPrinterResponse response, CancellationToken cancellationToken)
        {
            LoggerUtil.LogInfo($"IpAddress={ipAddress}, UUId={UUId}");
            // Preset so that any return which skips UpdateResponse, such as the cancellation exit,
            // still reports a failed driver install.
            response.Result = PsdrInstallResult.DriverInstallationFailed;
            // Either identifier alone is enough; the input is rejected only when both are null,
            // empty or whitespace.
            if (String.IsNullOrWhiteSpace(ipAddress) && string.IsNullOrWhiteSpace(UUId))
            {
                response.UpdateResponse(PsdrInstallResult.InvalidInputParam, "Invalid Input Parameters");
                return;
            }

            try
            {
                // Null inputs become empty strings here, so the later Trim and ToLower calls
                // cannot meet null.
                ipAddress = ipAddress?.Trim() ?? string.Empty;
                UUId = UUId?.Trim() ?? string.Empty;
                UUId = UUId.ToLower();

                EnsureWindowsUpdateServicesAreRunning();

                // Running the async call on the thread pool and blocking on it keeps its
                // continuations off the caller's context. Any exception arrives wrapped in an
                // AggregateException and is caught below, where it is written into the response.
                var task = Task.Run(async () => await PsdrHelper.InstallPrinterAsync(ipAddress, UUId, discoveryTimeout));
                task.Wait();
                // Replaces the queue name given to the constructor; every later step uses this
                // returned name.
                queueName = task.Result;

                LoggerUtil.LogInfo($"Returned from InstallPrinterAsync task. Got queueName:{queueName}");

                // The token is checked only after the install has returned, because the install
                // call itself never receives it; returning here leaves the preset failure result
                // and skips LogExit.
                if (cancellationToken.IsCancellationRequested)
                {
                    LoggerUtil.LogInfo("Task cancellation requested.");
                    return;
                }

                if (string.IsNullOrEmpty(queueName))
                {
                    LoggerUtil.LogInfo("Driver Installation Failed. Queue Name is Empty.");
                    response.UpdateResponse(PsdrInstallResult.DriverInstallationFailed, "Driver Installation Failed");
                    return;
                }
                else
                {
                    // A separate source, not linked to the caller's token, so cancelling the
                    // caller does not stop the polling below; only the timeout branch cancels it.
                    var cancellationTokenSource = new System.Threading.CancellationTokenSource();
                    CancellationToken token = cancellationTokenSource.Token;
                    LoggerUtil.LogInfo("Invoking CheckPrintQueueExistsAsync", "InstallPrinter");
                    var checkTask = Task.Run(async () => await CheckPrintQueueExistsAsync(queueName, 150000, token), token);
                    // Waits at most 150000 ms, the same limit handed to the polling loop. If the
                    // wait times out, completed is false and the result is never read.
                    bool completed = checkTask.Wait(150000, token);
                    if (completed && checkTask.Result)
                    {
                        // Checks the queueName field, which the polling may have switched to the
                        // name of a matching WSD queue.
                        driverUpgradeNeeded = IsClassDriverAssignedToQueue(queueName);
                        response.UpdateResponse(PsdrInstallResult.Success, "Success", queueName);
                    }
                    else
                    {
                        response.UpdateResponse(PsdrInstallResult.PrintQueueCreationFailed, "Failed to create queue till timeout");

                        // If CheckPrintQueueExistsAsync did not complete within the max wait time, cancel it.
                        if (!completed)
                        {
                            // The loop tests the token only after each 2-second delay, so polling
                            // stops at the end of its current round.
                            cancellationTokenSource.Cancel();  // Stop looking for the printer and timeout.
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.UpdateResponse(ex);
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Polls the installed queues every 2 s and matches them in three ways. An exact
        /// case-insensitive name match, or a WSD port whose friendly name equals the name, returns
        /// true at once. A WSD friendly name that contains both the extracted model name and host
        /// name is remembered and accepted only after the loop ends. Each match except the exact
        /// name match also stores the matched queue's name in the queueName field.
        /// </summary>
        private async Task<bool> CheckPrintQueueExistsAsync(string pnpxQueueName, int timeout, CancellationToken cancellationToken)
        {
            LoggerUtil.LogEntry($"queueName={pnpxQueueName}, timeout={timeout}");
            string pnpxQueueNameLC = pnpxQueueName.ToLower();
            Boolean IsQueueExists = false;
            Boolean mopriaMatchFound = false;
            List<String> matchedQueueList = new List<string>();
            try
            {
                string pnpxQueueHostName;
                string pnpxQueueSerialNumber;
                string pnpxQueueModelName = CommonUtil.ExtractModelNameAndHostName(pnpxQueueNameLC, out pnpxQueueHostName, out pnpxQueueSerialNumber);
                LoggerUtil.LogInfo($"[{pnpxQueueModelName}] [{pnpxQueueHostName}] [{pnpxQueueSerialNumber}]");

                // Number of polling rounds, for example 150000 / 2000 = 75. Because this is a
                // do-while loop, at least one round runs even when the timeout is below 2000.
                int iterationCnt = timeout / 2000;
                int count = 0;
                do
                {
                    // True when count is 0, 3, 6 and so on before the increment, so the waiting
                    // message is logged on every third round, about every 6 s.
                    if (count++ % 3 == 0)
                    {
                        LoggerUtil.LogInfo("**************** Waiting for queue creation.");
                    }

                    IEnumerable<PrintQueue> list = CommonUtil.GetInstalledPrintQueuesList();
                    foreach (PrintQueue item in list ?? Enumerable.Empty<PrintQueue>())
                    {
                        // The list holds every queue already compared without an exact match.
                        // Later rounds skip those queues, so each newly appearing queue is
                        // examined once.
                        if (false == matchedQueueList.Contains(item.QueueName))
                        {
                            LoggerUtil.LogInfo($"Comparing [{item.QueueName}] with [{pnpxQueueNameLC}]");
                            if (pnpxQueueNameLC.Equals(item.QueueName.ToLower()))
                            {
                                LoggerUtil.LogInfo("++++++++++++++++ Print queue exists now..");
                                IsQueueExists = true;
                                return IsQueueExists;
                            }
                            else
                            {
                                if (false == string.IsNullOrEmpty(item.PortName) && item.PortName.StartsWith("WSD-"))
                                {
                                    string wsdQueueName = PortUtil.ReadWsdPortFriendlyName(item.PortName, false).ToLower();
                                    if (pnpxQueueNameLC.Equals(wsdQueueName))
                                    {
                                        IsQueueExists = true;
                                        queueName = item.QueueName;
                                        LoggerUtil.LogInfo("+++++++++++++++++ Print queue exists now...");
                                        return IsQueueExists;
                                    }
                                    else
                                    {
                                        // Partial match: the loop keeps polling in case an exact
                                        // match appears. If several queues match this way, the
                                        // last one examined supplies queueName.
                                        if (wsdQueueName.Contains(pnpxQueueModelName) && wsdQueueName.Contains(pnpxQueueHostName))
                                        {
                                            mopriaMatchFound = true;
                                            queueName = item.QueueName;  // Updating queueName
                                        }
                                    }
                                }
                                // Runs for every non-matching queue, WSD or not, so the
                                // partial-match test is never repeated for the same queue.
                                matchedQueueList.Add(item.QueueName);
                                LoggerUtil.LogInfo($"====> Adding [{item.QueueName}] to matched queueList.");
                            }
                        }
                    }
                    await Task.Delay(2000);   // Check every 2 seconds
                } while (count < iterationCnt && !cancellationToken.IsCancellationRequested);

                // Reached only after every round has finished or the token was cancelled, so a
                // partial match costs the full wait.
                if (mopriaMatchFound)
                {
                    IsQueueExists = true;
                    LoggerUtil.LogInfo("++++++++++++++++ Mopria Print queue exists now...");
                    return IsQueueExists;
                }
            }
            catch (Exception exception)
            {
                // An exception ends the polling with false, even if a partial match had been
                // found; queueName may already hold that queue's name.
                LoggerUtil.LogException(exception);
            }
            LoggerUtil.LogExit();
            return IsQueueExists;
        }

        /// <summary>
        /// Reads the queueName field rather than the printQueueName argument. It returns true when
        /// the registry driver name contains "Class" in any casing, for example a name ending in
        /// "Class Driver".
        /// </summary>
        internal bool IsClassDriverAssignedToQueue(string printQueueName)
        {
            Boolean isClassDriver = false;
            if (string.IsNullOrEmpty(queueName))
            {
                return isClassDriver;
            }

            string driverName = CommonUtil.ReadPrintersRegistryData(queueName, "Printer Driver");
            isClassDriver = (-1 != driverName.IndexOf("Class", 0, StringComparison.OrdinalIgnoreCase));
            LoggerUtil.LogInfo($"Driver name = {driverName}, isClassDriver = {isClassDriver}");
            return isClassDriver;
        }

        internal PsdrUpdateDriverResponse TriggerDriverUpdate()
        {
            LoggerUtil.LogEntry();
            Boolean isDriverUpdateSuccess = false;
            string driverName = null;

            PsdrUpdateDriverResponse response = new PsdrUpdateDriverResponse();
            Stopwatch updateStopWatch = Stopwatch.StartNew();

            // This return comes before the try block, so the finally block does not run and the
            // response stays as constructed.
            if (string.IsNullOrEmpty(queueName))
            {
                return response;
            }

            try
            {
                driverName = CommonUtil.ReadPrintersRegistryData(queueName, "Printer Driver");
                LoggerUtil.LogInfo("********************* Driver name before update: " + driverName);

                // A driver update is attempted only for Class drivers; any other driver counts as
                // success without an update.
                if (-1 != driverName.IndexOf("Class", 0, StringComparison.OrdinalIgnoreCase))
                {
                    string deviceHWId = CommonUtil.GetHardwareId(queueName);   // WSDPrint\HPDeviceName-xxx-Modelnanme
                    string deviceInstanceId = CommonUtil.GetDeviceInstanceId(queueName);

                    // This return is inside the try block, so the finally block still runs and
                    // records the result and elapsed time first.
                    if (string.IsNullOrEmpty(deviceHWId) || string.IsNullOrEmpty(deviceInstanceId))
                    {
                        return response;
                    }

                    // Keeps only the segment after the last backslash; for example
                    // "WSDPRINT\Vendor-Model" becomes "Vendor-Model". An id with no backslash is
                    // used unchanged.
                    string[] strSpilt = deviceHWId.Split('\\');
                    if (strSpilt.Length > 1)
                    {
                        deviceHWId = strSpilt[strSpilt.Length - 1];
                    }

                    var task = Task.Run(async () => await PsdrHelper.TriggerDriverUpdate(deviceHWId, deviceInstanceId));
                    task.Wait();
                    isDriverUpdateSuccess = task.Result;
                    LoggerUtil.LogInfo($"Driver Update result={task.Result}");
                }
                else
                {
                    isDriverUpdateSuccess = true;
                }

                // Read only so the log shows the driver name after the update; it does not affect
                // the result.
                string updatedDriverName = CommonUtil.ReadPrintersRegistryData(queueName, "Printer Driver");
                LoggerUtil.LogInfo("************************ Driver name after update " + updatedDriverName);
            }
            catch (AggregateException ae)
            {
                LoggerUtil.LogException(ae);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            finally
            {
                updateStopWatch.Stop();
                // An HP or Hewlett driver name is reported as success whatever the update outcome
                // was; a driver name never read is no such name.
                if (!string.IsNullOrEmpty(driverName) && (true == driverName.ToLower().Contains("hp") || driverName.ToLower().Contains("hewlett")))
                {
                    isDriverUpdateSuccess = true;   // On-Premise healing
                }
                response.UpdateResponse(isDriverUpdateSuccess, updateStopWatch.ElapsedMilliseconds);
            }
            LoggerUtil.LogExit();
            return response;
        }

        /// <summary>
        /// Scenario --> If IP address is different/UUID is not matching with Queue then trigger correct driver.
        /// So, basically we are triggering driver based on ipAddress and UUId from PNPX to stamp correct driver package.
        /// </summary>
        /// <param name="ipAddress">IP Address</param>
        /// <param name="UUId">Device UUID</param>
        /// <returns></returns>
        public Boolean TriggerDriverUpdateOnQueueCreationFailure(string ipAddress, string UUId)
        {
            Boolean isDriverUpdateSuccess = false;
            string deviceHWId = string.Empty;
            string deviceInstanceId = string.Empty;
            string printerKey = string.Empty;

            LoggerUtil.LogEntry();
            try
            {
                // WSD device nodes are found by the "WSD-" prefix of their subkey names under this
                // key.
                string printEnumRegPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\";
                List<String> registrySubKeys = RegistryUtil.GetRegistrySubKeys(printEnumRegPath);
                registrySubKeys = registrySubKeys.Where(x => x.StartsWith("WSD-")).ToList();

                LoggerUtil.LogInfo($"subkey count = {registrySubKeys?.Count()}");

                if (registrySubKeys == null || registrySubKeys.Count() == 0)
                {
                    return isDriverUpdateSuccess;
                }

                if (false == string.IsNullOrEmpty(UUId))
                {
                    // Uses the first device whose ContainerID contains the UUID, comparing both in
                    // lower case.
                    printerKey = registrySubKeys.Find(key => RegistryUtil.GetRegistryValue(printEnumRegPath + key, "ContainerID").ToLower().Contains(UUId.ToLower()));
                }

                // Falls back to the IP address only when no UUID was given or no device matched
                // it; it uses the first device whose LocationInformation contains the address.
                if (string.IsNullOrEmpty(printerKey) && false == string.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = ipAddress.ToLower();
                    printerKey = registrySubKeys.Find(key => RegistryUtil.GetRegistryValue(printEnumRegPath + key, "LocationInformation").ToLower().Contains(ipAddress));
                }

                if (false == string.IsNullOrEmpty(printerKey))
                {
                    List<string> HardwareIdList = RegistryUtil.GetRegistryValueMultiString((printEnumRegPath + printerKey), "HardwareID") ;
                    if (HardwareIdList != null && HardwareIdList.Count() > 0)
                    {
                        // Picks the first hardware id with no backslash, which matches the
                        // stripped form TriggerDriverUpdate passes. If no id qualifies, deviceHWId
                        // becomes null and no update is triggered.
                        deviceHWId = HardwareIdList.Find(x => !x.Contains('\\'));
                        // Rebuilds the device instance path from the registry location where the
                        // device key was found.
                        deviceInstanceId = "SWD\\PRINTENUM\\" + printerKey;
                    }
                } 

                if (false == string.IsNullOrEmpty(deviceHWId))
                {
                    // The update's own result is only logged. Success is decided below by whether
                    // a driver name can be read for the queueName field.
                    var task = Task.Run(async () => await PsdrHelper.TriggerDriverUpdate(deviceHWId, deviceInstanceId));
                    task.Wait();

                    LoggerUtil.LogInfo($"******************** Driver Update result={task.Result}");
                    string driverName = null;
                    driverName = CommonUtil.ReadPrintersRegistryData(queueName, "Printer Driver");
                    LoggerUtil.LogInfo("Driver name after update " + driverName);
                    if (false == string.IsNullOrEmpty(driverName))
                    {
                        isDriverUpdateSuccess = true;
                        LoggerUtil.LogInfo("Driver update is successful for Queue creation failure case!!!");
                    }
                }

            }
            catch (AggregateException ae)
            {
                LoggerUtil.LogException(ae);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogInfo($"Method Exit. isDriverUpdateSuccess=[{isDriverUpdateSuccess}]");
            return isDriverUpdateSuccess;
        }

        /// <summary>
        /// Returns null when the lookup yields nothing or fails before the dictionary exists. An
        /// exception after that point, for example from the Uri parse, returns the partly filled
        /// dictionary without "ipAddress".
        /// </summary>
        internal Dictionary<string, string> GetPrinterInfofromSerialNumber(string serialNumber, uint discoveryTimeout)
        {
            LoggerUtil.LogEntry($"serialNumber={serialNumber}, discoveryTimeout = {discoveryTimeout}");

            Dictionary<string, string> printerDetails = null;
            try
            {
                JObject responsePrinterObj = GetPrinterInstanceDetailsBasedOnSerialNumber(serialNumber, discoveryTimeout);
                if (responsePrinterObj != null)
                {
                    printerDetails = new Dictionary<string, string>();
                    printerDetails.Add("UUId", responsePrinterObj.Value<string>("UUId"));
                    printerDetails.Add("printerName", responsePrinterObj.Value<string>("printerName"));
                    printerDetails.Add("modelNumber", responsePrinterObj.Value<string>("modelNumber"));
                    printerDetails.Add("SerialNumber", responsePrinterObj.Value<string>("SerialNumber"));

                    string strIPAddress = responsePrinterObj.Value<string>("ipAddress");
                    if (false == string.IsNullOrEmpty(strIPAddress))
                    {
                        // The value must be an absolute URI; only its host part is stored, without
                        // the scheme, port or path.
                        Uri urlAddress = new Uri(strIPAddress);
                        printerDetails.Add("ipAddress", urlAddress.Host);
                    }
                    LoggerUtil.LogInfo($"printerDetails.Count={printerDetails.Count}");
                }
            }
            catch (AggregateException ae)
            {
                LoggerUtil.LogException(ae);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogExit();
            return printerDetails;
        }

        /// <summary>
        /// Returns null when discovery finds nothing or throws; the exception is logged and not
        /// rethrown.
        /// </summary>
        internal JObject GetPrinterInstanceDetailsBasedOnSerialNumber(string serialNumber, uint discoveryTimeout)
        {
            JObject printerDetails = null;
            LoggerUtil.LogEntry($"serialNumber={serialNumber}, discoveryTimeout = {discoveryTimeout}");

            try
            {
                EnsureWindowsUpdateServicesAreRunning();

                var task = Task.Run(async () => await PsdrHelper.GetPrinterDetailsAsync(serialNumber, discoveryTimeout));
                task.Wait();
                printerDetails = task.Result;
            }
            catch (AggregateException ae)
            {
                LoggerUtil.LogException(ae);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogExit();
            return printerDetails;
        }
    }
}
