using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.IO;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// Serialises driver download, install, upgrade and device-metadata work through one shared
    /// lock, so two requests never stage drivers or create queues at the same time.
    /// </summary>
    internal static class SmartDriverHelper
    {
        private static readonly object lockObj = new object();

        #region Install Driver
        internal static bool PerformInstallDriverPreChecks(PsdrInstallPrinterResponse response)
        {
            if (!PerformPreChecks(response))
            {
                return false;
            }
            
            // A Roam queue already present counts as a failed pre-check; its name is copied into
            // the response so the caller learns which queue blocks the install.
            if (PrintQueueHelper.IsRoamQueueInstalled(out string roamQName))
            {
                response.PrintQueueName = roamQName;
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only when the package asks for a forced install, a Roam queue exists and its driver
        /// version differs from the package's, compared case-insensitively as text. A missing queue
        /// name or either version empty gives false.
        /// </summary>
        internal static bool IsForcedInstallRequired(PsdrInstallPrinterResponse response, SmartDriverPackageInfo packageInfo)
        {
            bool isForcedInstallRequired = false;
            // ForcedInstall must not be null here, or ToLower throws; any value other than "true"
            // in any casing means no forced install.
            if (packageInfo.ForcedInstall.ToLower().Equals("true"))
            {
                SmartDriverUtil.GetInstalledRoamQueueDetails(out string roamQueueName, out var roamDriverVersion, out _);
                if (!string.IsNullOrEmpty(roamQueueName) && !string.IsNullOrEmpty(roamDriverVersion) && !string.IsNullOrEmpty(packageInfo.DriverVersion)
                    && !roamDriverVersion.ToLower().Equals(packageInfo.DriverVersion.ToLower()))
                {
                    isForcedInstallRequired = true;
                }
            }
            LoggerUtil.LogInfo($"isForcedInstallRequired = {isForcedInstallRequired}");
            return isForcedInstallRequired;
        }
        
        internal static bool IsForcedUninstallRequired(PsdrInstallPrinterResponse response, SmartDriverPackageInfo packageInfo)
        {
            bool isForcedInstallRequired = false;
            if (packageInfo.ForcedInstall.ToLower().Equals("true"))
            {
                SmartDriverUtil.GetInstalledRoamQueueDetails(out string roamQueueName, out var roamDriverVersion, out _);
                
                // An installed version that is empty or malformed is not compared, so it asks for
                // no forced uninstall; the update check then reports it.
                if (roamQueueName != null && Version.TryParse(roamDriverVersion, out var currentVersion))
                {
                    var incomingVersion = new Version(packageInfo.DriverVersion);
                    var result = currentVersion.CompareTo(incomingVersion);
                    
                    if (result > 0)
                    {
                        isForcedInstallRequired = true;
                    }
                }
            }
            LoggerUtil.LogInfo($"isForcedInstallRequired = {isForcedInstallRequired}");
            return isForcedInstallRequired;
        }
        #endregion

        #region Upgrade Driver
        /// <summary>
        /// Upgrading needs an existing Roam queue, the reverse of the install pre-check; on success
        /// the queue name is stored in the response.
        /// </summary>
        internal static bool PerformUpgradeDriverPreChecks(PsdrInstallPrinterResponse response)
        {
            if (!PerformPreChecks(response))
            {
                return false;
            }

            if (!PrintQueueHelper.IsRoamQueueInstalled(out var roamQName))
            {
                response.UpdateResponse(PsdrInstallResult.RoamQueueDoesNotExist, $"HP Roam queue is not installed in the system.");
                return false;
            }
            response.PrintQueueName = roamQName;
            return true;
        }
        /// <summary>
        /// Diagnostics support is checked before elevation, so an unsupported system reports that
        /// result without any attempt to elevate.
        /// </summary>
        internal static bool PerformPreChecks(PsdrInstallPrinterResponse response)
        {
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrInstallResult.DiagnosticsNotSupported, $"Diagnostics is not supported on this system.");
                return false;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return false;
            }
            return true;
        }
        #endregion

        #region Install Device Metadata
        /// <summary>
        /// Same order as PerformPreChecks, but reports through the device-metadata result codes,
        /// and metadata is only installed when a Roam queue already exists.
        /// </summary>
        internal static bool PerformDXPInstallPreChecks(PsdrInstallDXPResponse response)
        {
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrInstallDXPResult.DiagnosticsNotSupported, $"Diagnostics is not supported on this system.");
                return false;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return false;
            }

            if (!PrintQueueHelper.IsRoamQueueInstalled(out var roamQueueName))
            {
                response.UpdateResponse(PsdrInstallDXPResult.RoamQueueDoesNotExist, $"HP Roam queue is not installed in the system.");
                return false;
            }

            return true;
        }
        #endregion

        #region Download Driver
        /// <summary>
        /// With checkRoamQueueExistsBeforeDownload set, an installed Roam queue aborts the
        /// download. Any failure is written into the response rather than thrown.
        /// </summary>
        internal static void DownloadSmartDriver(PsdrDownloadSmartDriverResponse response, bool checkRoamQueueExistsBeforeDownload)
        {
            LoggerUtil.LogEntry(' ');
            lock (lockObj)
            {
                try
                {
                    if (checkRoamQueueExistsBeforeDownload && PrintQueueHelper.IsRoamQueueInstalled(out var roamQName))
                    {
                        response.UpdateResponse(false, null, "Roam Queue is already installed, hence aborting the download.");
                        return;
                    }
                    SmartDriverUtil.DownloadSmartDriverPackageInfoAndPackage(null, out var packageInfo, "driver_rqueue");
                    response.UpdateResponse(true, packageInfo);
                }
                catch (Exception ex)
                {
                    response.UpdateResponse(ex);
                    LoggerUtil.LogException(ex);
                    
                }
            }
            LoggerUtil.LogExit(' ');
        }
        #endregion

        /// <summary>
        /// Returns null when no queue matches or listing fails. The name comparison is exact and
        /// case-sensitive.
        /// </summary>
        internal static SystemPrintQueue GetInstalledPrintQDetails(string printQueueName)
        {
            LoggerUtil.LogEntry(' ');
            try
            {
                foreach (var pQ in PrintQueueHelper.GetSystemPrintQueueList(true))
                {
                    if (pQ.Name.Equals(printQueueName))
                    {
                        return pQ;
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit(' ');
            return null;
        }

        /// <summary>
        /// Whatever packageInfo the caller passes is overwritten by the freshly downloaded package
        /// info before use.
        /// </summary>
        internal static void InstallSmartDriver(PsdrInstallPrinterResponse response, SmartDriverPackageInfo packageInfo = null)
        {
            LoggerUtil.LogEntry(' ');
            // Receives the default-printer outcome so that a failure there never overwrites the
            // install result in response.
            var originalResponse = new PsdrInstallPrinterResponse();
            lock (lockObj)
            {
                try
                {
                    packageInfo = SmartDriverUtil.DownloadAndParseSmartDriverPackageInfoXml();
                    if (packageInfo != null)
                    {
                        if (!SmartDriverUtil.IsHPSmartVersionCompatible(packageInfo.HPSmartMinVer))
                        {
                            response.UpdateResponse(PsdrInstallResult.InCompatibleSmartAppVersion,
                                $"Incompatible Smart App Version detected");
                            return;
                        }

                        // Without a forced reinstall, a failed pre-check is reported as an
                        // existing queue, unless the pre-check already reported its own cause
                        // (missing diagnostics support or elevation).
                        if (!IsForcedInstallRequired(response, packageInfo) && !PerformInstallDriverPreChecks(response))
                        {
                            if (response.Result == PsdrInstallResult.Success)
                            {
                                response.UpdateResponse(PsdrInstallResult.RoamQueueAlreadyExists,
                                    $"HP Roam queue is already installed. Multiple Roam queues are not suported.");
                            }
                            return;
                        }
                        
                        //If previous Roam Queue available, uninstall it
                        if(IsForcedInstallRequired(response, packageInfo) && !PerformInstallDriverPreChecks(response))
                        {
                            SmartDriverUtil.DoForcedUninstall(packageInfo);
                        }
                        
                        SmartDriverUtil.DownloadSmartDriverPackageInfoAndPackage(response, out packageInfo, "driver_rqueue");

                        // Once the download is completed, install the driver
                        if (packageInfo != null && !string.IsNullOrEmpty(packageInfo.DriverPackageDownloadPath))
                        {
                            // Remove the legacy package if exists
                            PrintUtil.RemovePrinterDriverPackage(packageInfo.DriverName);
                            // Extraction gives the root folder, and the INF path below is built
                            // from it, so StagePrinterDriver must follow it.
                            SmartDriverUtil.ExtractArchive(packageInfo.DriverPackageDownloadPath, out var driverRootFolderPath);

                            SmartDriverUtil.StagePrinterDriver(response, driverRootFolderPath + @"\" + packageInfo.DriverInfFileName, packageInfo.DriverName);

                            // Create port for the RQueue if needed
                            SmartDriverUtil.CreateLocalPort(response, packageInfo.RQueuePortName);

                            // Create the print Queue
                            SmartDriverUtil.CreateRoamPrintQueue(response, packageInfo.RQueueName, packageInfo.RQueuePortName, packageInfo.DriverName);

                            // Try set it as default printer
                            SmartDriverUtil.TrySetDefaultPrinter(originalResponse, packageInfo.RQueueName);

                            // The version lookup may throw; the plain "Success" text then stands
                            // and the install still reports success.
                            string successMessage = "Success";
                            try
                            {
                                successMessage = "Successfully created a queue with Driver \"" + packageInfo.DriverName + "\" and Version " + PrintUtil.GetPrinterDriverVersion(packageInfo.RQueueName);
                            }
                            catch (Exception) { }

                            response.UpdateResponse(PsdrInstallResult.Success, successMessage, packageInfo.RQueueName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                    // A step that failed has recorded its own result; any other error is reported
                    // as an internal one.
                    if (response.Result == PsdrInstallResult.Success)
                    {
                        response.UpdateResponse(ex);
                    }
                }
                finally
                {
                    // Runs on every exit, including the early returns, so the queue name is filled
                    // in and the temp archive and its extracted folder are removed whenever
                    // package info was parsed.
                    if (packageInfo != null)
                    {
                        response.PrintQueueName = packageInfo.RQueueName;
                        CommonUtil.TryDeleteFileFromTempDirectory(packageInfo.DriverPackageDownloadPath);
                        if (!string.IsNullOrEmpty(packageInfo.DriverPackageDownloadPath))
                        {
                            CommonUtil.TryDeleteFolderFromTempDirectory(Path.GetFileNameWithoutExtension(packageInfo.DriverPackageDownloadPath));
                        }
                    }
                    LoggerUtil.LogInfo("Inside SmartDriverHelperInstallSmartDriver finally block");
                    LoggerUtil.LogExit(' ');
                }
            }
        }


        /// <summary>
        /// Pre-checks run outside the lock, so a request rejected early never waits behind another
        /// driver operation.
        /// </summary>
        internal static void UpgradeSmartDriver(PsdrInstallPrinterResponse response, string HPSmartInstalledVersion)
        {
            LoggerUtil.LogEntry(' ');
            var installForcefully = false;
            var originalResponse = new PsdrInstallPrinterResponse();

            if (!PerformUpgradeDriverPreChecks(response))
            {
                return;
            }

            lock (lockObj)
            {
                string driverRootFolderPath = string.Empty;
                try
                {
                    var isUpgradeCompleted = false;
                    var packageInfo = SmartDriverUtil.DownloadAndParseSmartDriverPackageInfoXml();
                    if (packageInfo != null)
                    {
                        if (!SmartDriverUtil.IsHPSmartVersionCompatible(packageInfo.HPSmartMinVer))
                        {
                            response.UpdateResponse(PsdrInstallResult.InCompatibleSmartAppVersion,
                                $"Incompatible Smart App Version detected");
                            return;
                        }

                        SmartDriverUtil.GetInstalledRoamQueueDetails(out var printQueueName, out var currentDriverVersion, out var currentDriverName);

                        if(IsForcedUninstallRequired(response, packageInfo))
                        {
                            if (packageInfo != null && SmartDriverUtil.DoForcedUninstall(packageInfo))
                            {
                                installForcefully = true;
                                currentDriverVersion = "0.0.0.0";
                            }
                        }
                        if (SmartDriverUtil.IsDriverUpdateAvailable(response, packageInfo.DriverVersion, currentDriverVersion))
                        {
                            isUpgradeCompleted = true;

                            DownloadLatestSmartDriverForUpdate(response, packageInfo, out driverRootFolderPath);

                            SmartDriverUtil.StagePrinterDriver(response, driverRootFolderPath + @"\" + packageInfo.DriverInfFileName, packageInfo.DriverName);

                            if (installForcefully)
                            {
                                // Create port for the RQueue if needed
                                SmartDriverUtil.CreateLocalPort(response, packageInfo.RQueuePortName);

                                // Create the print Queue
                                SmartDriverUtil.CreateRoamPrintQueue(response, packageInfo.RQueueName, packageInfo.RQueuePortName, packageInfo.DriverName);

                                // Try set it as default printer
                                SmartDriverUtil.TrySetDefaultPrinter(originalResponse, packageInfo.RQueueName);
                            }
                            else
                            {
                                // On a normal upgrade the queue already exists; only the old
                                // driver package is unstaged after the new one is staged.
                                SmartDriverUtil.UnstagePrinterDriver(response, currentDriverName);
                            }

                            try
                            {
                                var successMessage = "Successfully upgraded R-Queue Driver \"" + packageInfo.DriverName + "\" to Version " + packageInfo.DriverVersion;
                                response.UpdateResponse(PsdrInstallResult.Success, successMessage, printQueueName);
                            }
                            catch (Exception) { }
                        }
                        if (!isUpgradeCompleted)
                        {
                            response.UpdateResponse(PsdrInstallResult.NoUpdateAvailable, "No Driver Update Available. Latest driver is already installed.", printQueueName);
                        }
                        // Only set when package info was parsed; if package info fails to parse,
                        // response is left without a result.
                        response.TelemetryDriverData.updateDriverAPIResultCode = response.Result.ToString();
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                    // A step that failed has recorded its own result; any other error is reported
                    // as an internal one.
                    if (response.Result == PsdrInstallResult.Success)
                    {
                        response.UpdateResponse(ex);
                    }
                    response.TelemetryDriverData.updateDriverAPIResultCode = response.Result.ToString();
                }
                finally
                {
                    // The exit log is written only when a driver folder was extracted.
                    if (!string.IsNullOrEmpty(driverRootFolderPath))
                    {
                        CommonUtil.TryDeleteFolderFromTempDirectory(Path.GetFileNameWithoutExtension(driverRootFolderPath));
                        LoggerUtil.LogExit(' ');
                    }
                }
            }
        }


        internal static void InstallSmartDriverDeviceMetadataPackage(PsdrInstallDXPResponse response)
        {
            LoggerUtil.LogEntry(' ');

            if (!PerformDXPInstallPreChecks(response))
            {
                return;
            }

            lock (lockObj)
            {
                var tempDownloadedFilePath = string.Empty;
                var originalResponse = new PsdrInstallPrinterResponse();

                try
                {
                    tempDownloadedFilePath =
                        SmartDriverUtil.DownloadSmartDriverPackageInfoAndPackage(originalResponse, out var packageInfo, "DXP");
                    SmartDriverUtil.ExtractArchive(tempDownloadedFilePath, out var packageRoot);
                    SmartDriverUtil.InstallSmartDriverDeviceMetadataPackage(response, packageRoot);

                    var successMessage = "Successfully installed device metadata for R-Queue.";
                    response.UpdateResponse(PsdrInstallDXPResult.Success, successMessage);
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
                finally
                {
                    // A download failure shows up only in originalResponse, so it is turned into
                    // the metadata-specific failure code here.
                    if (originalResponse.Result.Equals(PsdrInstallResult.DriverDownloadFailed))
                    {
                        response?.UpdateResponse(PsdrInstallDXPResult.DXPPackageDownloadFailed, originalResponse.Message);
                    }

                    if (!string.IsNullOrEmpty(tempDownloadedFilePath))
                    {
                        CommonUtil.TryDeleteFileFromTempDirectory(tempDownloadedFilePath);
                        CommonUtil.TryDeleteFolderFromTempDirectory(Path.GetFileNameWithoutExtension(tempDownloadedFilePath));
                    }

                    // Telemetry is gathered on originalResponse and then copied, because the
                    // download step records into that object.
                    TelemetryUtil.UpdateTelemetryDataForSmartDriverInstallation(originalResponse, isDXPInstall: true);
                    response.TelemetryDriverData = originalResponse.TelemetryDriverData;
                }
            }
            LoggerUtil.LogExit(' ');
        }

        #region Private Functions

        /// <summary>
        /// Records a download failure in response and rethrows, so the caller skips staging. The
        /// downloaded archive is always deleted, while the extracted folder is left for the caller
        /// to clean up.
        /// </summary>
        private static void DownloadLatestSmartDriverForUpdate(PsdrInstallPrinterResponse response, SmartDriverPackageInfo smartDriverPackageInfo, out string driverRootFolderPath)
        {
            string tempFilePath = String.Empty;
            driverRootFolderPath = string.Empty;
            try
            {
                SmartDriverUtil.TryDownloadSmartDriverPackage(smartDriverPackageInfo.DriverPackageDownloadLink, out tempFilePath);
                SmartDriverUtil.ExtractArchive(tempFilePath, out driverRootFolderPath);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                response.UpdateResponse(PsdrInstallResult.DriverDownloadFailed, "Failed to download latest smart driver.");
                throw ex;
            }
            finally
            {
                // Delete the downloaded temporary file
                if (!string.IsNullOrEmpty(tempFilePath))
                {
                    CommonUtil.TryDeleteFileFromTempDirectory(tempFilePath);
                }
            }
        }
        #endregion Private Functions
    }
}
