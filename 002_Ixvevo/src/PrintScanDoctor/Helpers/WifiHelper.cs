using System;

using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    internal static class WifiHelper
    {
        private const string WlanServiceName = "WlanSvc";
        /// <summary>
        /// Service state value compared against GetServiceStatus for WlanSvc.
        /// </summary>
        private const ulong ServiceStateRunning = 4;

        private static readonly object lockObj = new object();
        /// <summary>
        /// Unknown and Domain are rejected before the diagnostics check, so invalid input reports
        /// its own result even on unsupported systems.
        /// </summary>
        internal static bool ValidateNwCategoryApiInputs(PsdrWifiNetworkCategory category, PsdrSetNwCategoryResponse response)
        {
            bool returnResult = true;
            if (category == PsdrWifiNetworkCategory.Unknown)
            {
                response.UpdateNwCategoryResponse(PsdrNetworkCategoryResult.InvalidInputParam, "");
                returnResult = false;
            }
            else if (category == PsdrWifiNetworkCategory.Domain)
            {
                response.UpdateNwCategoryResponse(PsdrNetworkCategoryResult.CannotSetToDomainNW, "");
                returnResult = false;
            }
            else if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateNwCategoryResponse(PsdrNetworkCategoryResult.DiagnosticsNotSupported, "");
                returnResult = false;
            }

            return returnResult;
        }

        /// <summary>
        /// Returns true only when this call started WlanSvc, so callers stop only a service they
        /// started themselves and leave one that was already running as it was.
        /// </summary>
        private static bool EnsureWlanServiceIsRunning()
        {
            bool stopWlanServiceAfterApiCompletes = false;
            ulong status = ServiceUtil.GetServiceStatus(WlanServiceName);
            if (ServiceStateRunning != status)
            {
                ServiceUtil.StartService(WlanServiceName);
                stopWlanServiceAfterApiCompletes = true;
            }
            return stopWlanServiceAfterApiCompletes;
        }

        internal static void GetWifiNetworkCategory(PsdrGetNwCategoryResponse response)
        {
            LoggerUtil.LogEntry(' ');
            bool stopWlanServiceAfterApiCompletes = false;

            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateNwCategoryResponse(PsdrNetworkCategoryResult.DiagnosticsNotSupported, "");
                return;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateNwCategoryResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            // The lock keeps one call from stopping WlanSvc while another is still using it.
            lock (lockObj)
            {
                try
                {
                    stopWlanServiceAfterApiCompletes = EnsureWlanServiceIsRunning();
                    WifiUtil.GetWifiNetworkCategory(response);
                }
                catch (Exception ex)
                {
                    response.UpdateNwCategoryResponse(ex);
                }
                finally
                {
                    // Runs even when the Wi-Fi call throws, so a service started here is not left
                    // running.
                    if (stopWlanServiceAfterApiCompletes)
                    {
                        ServiceUtil.StopService(WlanServiceName);
                    }
                }
            }
            LoggerUtil.LogExit("Category = " + response.Category.ToString());
        }

        internal static void SetWifiNetworkCategory(PsdrWifiNetworkCategory category, PsdrSetNwCategoryResponse response)
        {
            LoggerUtil.LogEntry($"Category={category.ToString()}");
            bool stopWlanServiceAfterApiCompletes = false;

            if (!ValidateNwCategoryApiInputs(category, response))
            {
                return;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateNwCategoryResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            lock (lockObj)
            {
                try
                {
                    stopWlanServiceAfterApiCompletes = EnsureWlanServiceIsRunning();
                    WifiUtil.SetWifiNetworkCategory(category, response);
                }
                catch (Exception ex)
                {
                    response.UpdateNwCategoryResponse(ex);
                }
                finally
                {
                    if (stopWlanServiceAfterApiCompletes)
                    {
                        ServiceUtil.StopService(WlanServiceName);
                    }
                }
            }

            LoggerUtil.LogExit(' ');
        }

        internal static void GetWirelessPassphrase(PsdrGetWiFiPassphraseResponse response)
        {
            LoggerUtil.LogEntry(' ');
            bool stopWlanServiceAfterApiCompletes = false;

            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrGetWirelessPassphraseResult.DiagnosticsNotSupported, "", $"Diagnostics is not supported on this system.");
                return;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                return;
            }

            lock (lockObj)
            {
                try
                {
                    stopWlanServiceAfterApiCompletes = EnsureWlanServiceIsRunning();
                    WifiUtil.GetWifiPassphrase(response);
                }
                catch (Exception ex)
                {
                    response.UpdateResponse(ex);
                }
                finally
                {
                    if (stopWlanServiceAfterApiCompletes)
                    {
                        ServiceUtil.StopService(WlanServiceName);
                    }
                }
            }
            LoggerUtil.LogExit(' ');
        }
    }
}
