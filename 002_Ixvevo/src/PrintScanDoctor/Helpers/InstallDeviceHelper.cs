using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// Validates install requests and installs a network printer by IP address or device UUID under
    /// a timeout, then may start a driver update in the background.
    /// </summary>
    internal static class InstallDeviceHelper
    {
        private static readonly object lockObj = new object();

        /// <summary>
        /// Function to validate IP address
        /// </summary>
        /// <param name="ipAddress">string containing IP address </param>
        /// <returns> boolean containing the response for success or failure of the operation </returns>
        public static bool ValidateIPAddress(string ipAddress)
        {
            bool result = false;

            // Null, empty or whitespace input is rejected without parsing.
            if(!string.IsNullOrWhiteSpace(ipAddress))
            {
                ipAddress = ipAddress.Trim();

                System.Net.IPAddress ip;

                var words = ipAddress.Split('.');
                // Requires four dot-separated parts or a colon because IPAddress.TryParse alone
                // accepts short forms; for example "10.1" would parse as 10.0.0.1.
                if (words.Length == 4 || ipAddress.Contains(":"))
                {
                    result = System.Net.IPAddress.TryParse(ipAddress, out ip);
                }
            }

            LoggerUtil.LogExit(string.Format("result={0}", result));
            return result;
        }

        /// <summary>
        /// Function to validate driver installation input parameters
        /// </summary>
        /// <param name="request">Install printer request</param>
        /// <param name="response">Install printer response</param>
        /// <returns> boolean containing the response for success or failure of the operation </returns>
        public static bool ValidateInstallDriverInputParams(PsdrInstallRequest request, PsdrInstallPrinterResponse response)
        {
            // Check if IP address is provided and that IP address is not all spaces
            string ipAddress = request.IpAddress;
            string uuid = request.UUId;
            
            // At least one of IP address and UUID must be present; when both are, both are
            // validated.
            if(string.IsNullOrWhiteSpace(ipAddress) && string.IsNullOrWhiteSpace(uuid))
            {
                response.UpdateResponse(PsdrInstallResult.InvalidInputParam, "Invalid IP address and UUID provided");
                return false;
            }
            
            if(!string.IsNullOrWhiteSpace(ipAddress) && !ValidateIPAddress(ipAddress))
            {
                response.UpdateResponse(PsdrInstallResult.InvalidIPaddress, "Invalid Ip address provided");
                return false;
            }
           
            if(!string.IsNullOrWhiteSpace(uuid))
            {
                // Validate that device GUID is valid
                Guid guid = Guid.Empty;
                if (!Guid.TryParse(uuid, out guid))
                {
                    response.UpdateResponse(PsdrInstallResult.InvalidUUID, "Invalid UUID provided");
                    return false;
                }
            }
            
            return true;
        }
        
        internal static bool PerformPreChecks(PsdrInstallRequest request, PsdrInstallPrinterResponse response)
        {
            // Validate input  params from caller application
            if (!ValidateInstallDriverInputParams(request, response))
            {
                LoggerUtil.LogInfo("Invalid input Parameters provided.");
                return false;
            }

            // Check if diagnostic can be run
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrInstallResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                return false;
            }

            // Ensure that PSDr Service is running in elevated mode
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return false;
            }
            //Get network category.
            PsdrGetNwCategoryResponse getNWCategory = new PsdrGetNwCategoryResponse();
            WifiHelper.GetWifiNetworkCategory(getNWCategory);
            response.UpdateResponse(getNWCategory.Category);

            return true;
        }

        // This is the main function to install the printer.
        internal static void InstallPrinterDevice(PsdrInstallRequest request, PsdrInstallPrinterResponse response)
        {
            // If any pre-check failed, return appropriate error response
            if (!PerformPreChecks(request, response))
                return;

            // Created outside the locks so the second locked block can read driverUpgradeNeeded
            // from the same instance.
            InstallDeviceUtil installObj = new InstallDeviceUtil(string.Empty);

            // Take lock so that only one install diagnostics can run at a time
            lock (lockObj)
            {
                // Enforce a timeout for the operation
                CancellationTokenSource cts = new CancellationTokenSource();
                CancellationToken ct = cts.Token;

                Task tInstallPrinter = Task.Run(() =>
                {
                    if (response.NetworkCategory == NetworkCategory.Wifi)
                    {
                        if (!string.IsNullOrWhiteSpace(request.IpAddress))
                        {
                         installObj.InstallPrinter(request.IpAddress, string.Empty, request.DiscoveryTimeout, response, ct);
                        }
                        //Try to install driver using UUID, if ip address is not given or not found.
                        if ((string.IsNullOrWhiteSpace(request.IpAddress) || response.Result == PsdrInstallResult.DeviceDiscoveryFailed || response.Result == PsdrInstallResult.FailedInternalError) && !string.IsNullOrWhiteSpace(request.UUId))
                        {
                            installObj.InstallPrinter(string.Empty, request.UUId, request.DiscoveryTimeout, response, ct);
                        }
                    }
                    else
                    {
                        //trying to install printer using IPaddress or UUID, whichever user send.
                        installObj.InstallPrinter(request.IpAddress, request.UUId, request.DiscoveryTimeout, response, ct);
                    }
                   
                    // Skipped after a timeout so a cancelled task does not start a driver update.
                    if (response.Result == PsdrInstallResult.PrintQueueCreationFailed && !ct.IsCancellationRequested)
                    {
                        LoggerUtil.LogInfo("PrintQueueCreationFailed, But Triggering windows update");

                        if (installObj.TriggerDriverUpdateOnQueueCreationFailure(request.IpAddress, request.UUId))
                        {
                            response.Result = PsdrInstallResult.Success;
                        }
                    }
                    LoggerUtil.LogInfo(String.Format("InstallPrinter response. Result={0}", response.Result));
                }, ct);

                // 360000 ms is 6 minutes. The timeout only requests cancellation; the task keeps
                // running until InstallPrinter observes the token and may still write to the
                // response after the timeout result is set.
                if (!tInstallPrinter.Wait(360000)) // Timeout if it takes more than 6 minutes
                {
                    LoggerUtil.LogInfo("Install printer driver failed due to timeout.");

                    // Cancel the ongoing task on timeout
                    cts.Cancel();

                    response.UpdateResponse(PsdrInstallResult.OperationTimedout, "Operation could not be completed before timeout.");
                }
            }
            
            //Update driver if Windows database is not upto date.
            lock (lockObj)
            {
                if (response.Result == PsdrInstallResult.Success && installObj.driverUpgradeNeeded)
                {
                    LoggerUtil.LogInfo("Triggering windows update");
                    response.Result = PsdrInstallResult.SuccessDriverUpgradeInProgress;
                    response.TelemetryDriverData.installDriverAPIResultCode = response.Result.ToString();
                    System.Diagnostics.Stopwatch watch = PsdrServiceHelper.StartTimer();

                    // Not awaited: the method returns SuccessDriverUpgradeInProgress at once, and
                    // the outcome goes back through SendUpdateDriverResponse. The telemetry fields
                    // set inside may be written after the telemetry update below has already run.
                    Task.Run(() =>
                    {
                        PsdrUpdateDriverResponse driverResponse = installObj.TriggerDriverUpdate();
                        driverResponse.NetworkCategory = response.NetworkCategory;
                        request.SendUpdateDriverResponse(driverResponse);
                        response.TelemetryDriverData.updateDriverAPIResultCode = driverResponse.Result.ToString();
                        string strTimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(watch);
                        // The elapsed time is read as the text after the first underscore;
                        // Convert.ToInt32 throws on a non-numeric part, and that exception stays
                        // in the unobserved task.
                        if (strTimeElapsed.Contains("_"))
                        {
                            string val = strTimeElapsed.Substring(strTimeElapsed.IndexOf("_") + 1);
                            response.TelemetryDriverData.updateDriverAPITimeElapsed = Convert.ToInt32(val);
                        }
                        LoggerUtil.LogInfo("Driver upgrade completed");
                    });
                }
            }
            TelemetryUtil.UpdateTelemetryDataForInstallation(request, response);
        }
    }
}
