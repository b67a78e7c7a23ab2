using System;
using Ixvevo.PrintScanDoctor.Issues.Shared;

namespace Ixvevo.PrintScanDoctor.Enums
{
    /// <summary>
    /// The result and message of a call. Every result enum has FailedInternalError (or
    /// InternalError), UserDeclinedUAC and OperationTimedout, which an exception and the elevation
    /// answer map to.
    /// </summary>
    public abstract class PsdrResponse<TResult> where TResult : struct
    {
        public TResult Result { get; set; }

        public string Message { get; set; }

        public void UpdateResponse(TResult result, string message = "")
        {
            Result = result;
            Message = message;
        }

        public void UpdateResponse(TResult result, Exception exception)
        {
            UpdateResponse(result, exception.Message);
        }

        public void UpdateResponse(Exception exception)
        {
            UpdateResponse(ResultNamed("FailedInternalError"), exception.Message);
        }

        /// <summary>The elevated service did not start: the user declined its prompt, or it timed out.</summary>
        public void UpdateResponse(UacResponse uacResponse)
        {
            UpdateResponse(ResultNamed(uacResponse == UacResponse.Timeout ? "OperationTimedout" : "UserDeclinedUAC"), "The elevated service is not running: " + uacResponse);
        }

        private static TResult ResultNamed(string name)
        {
            return (TResult)Enum.Parse(typeof(TResult), Enum.IsDefined(typeof(TResult), name) ? name : name.Replace("Failed", ""));
        }
    }

    public class PsdrRegisterMonitorResponse : PsdrResponse<PsdrRegisterMonitorResult>
    {
    }

    public class PsdrUnregisterMonitorResponse : PsdrResponse<PsdrUnregisterMonitorResult>
    {
    }

    /// <summary>When a scheduled task was last run and registered.</summary>
    public class TaskProperties
    {
        public string LastRunTime { get; set; }

        public string RegisteredDateTime { get; set; }
    }

    public class PsdrGetTaskPropertiesResponse : PsdrResponse<PsdrGetTaskPropertiesResult>
    {
        public TaskProperties TaskProperties { get; } = new TaskProperties();
    }

    /// <summary>Outcome of creating or updating one scheduled task.</summary>
    public class PsdrCreateOrUpdateTaskResponse : PsdrResponse<PsdrCreateOrUpdateTaskResult>
    {
        public string TaskName { get; set; }

        public void UpdateResponse(string taskName, PsdrCreateOrUpdateTaskResult result, string message)
        {
            TaskName = taskName;
            UpdateResponse(result, message);
        }
    }

    /// <summary>
    /// A network printer to install, by IP address or UUID. A driver upgrade the install starts
    /// reports its outcome later through UpdateDriverResponseReceived.
    /// </summary>
    public class PsdrInstallRequest
    {
        public string IpAddress { get; set; }

        public string UUId { get; set; }

        public uint DiscoveryTimeout { get; set; }

        public event Action<PsdrUpdateDriverResponse> UpdateDriverResponseReceived;

        internal void SendUpdateDriverResponse(PsdrUpdateDriverResponse response)
        {
            UpdateDriverResponseReceived?.Invoke(response);
        }
    }

    /// <summary>Outcome of a driver upgrade an install started.</summary>
    public class PsdrUpdateDriverResponse : PsdrResponse<PsdrInstallResult>
    {
        public NetworkCategory NetworkCategory { get; set; }

        public long TimeElapsedInMilliSeconds { get; set; }

        public void UpdateResponse(bool success, long timeElapsedInMilliSeconds)
        {
            UpdateResponse(success ? PsdrInstallResult.Success : PsdrInstallResult.DriverInstallationFailed);
            TimeElapsedInMilliSeconds = timeElapsedInMilliSeconds;
        }
    }

    /// <summary>Outcome of installing a printer or the universal driver.</summary>
    public class PsdrInstallPrinterResponse : PsdrResponse<PsdrInstallResult>
    {
        public string TimeElapsed { get; set; }

        public string PrintQueueName { get; set; }

        public NetworkCategory NetworkCategory { get; set; }

        public TelemetryDriverData TelemetryDriverData { get; set; } = new TelemetryDriverData();

        public void UpdateResponse(PsdrInstallResult result, string message, string printQueueName)
        {
            UpdateResponse(result, message);
            PrintQueueName = printQueueName;
        }

        /// <summary>A machine on a known Wi-Fi category is on Wi-Fi.</summary>
        public void UpdateResponse(PsdrWifiNetworkCategory wifiCategory)
        {
            NetworkCategory = wifiCategory == PsdrWifiNetworkCategory.Unknown ? NetworkCategory.Unknown : NetworkCategory.Wifi;
            TelemetryDriverData.networkCategory = NetworkCategory.ToString();
        }
    }

    /// <summary>Outcome of downloading the universal driver, with its package.</summary>
    public class PsdrDownloadSmartDriverResponse : PsdrResponse<PsdrInstallResult>
    {
        public string TimeElapsed { get; set; }

        public SmartDriverPackageInfo PackageInfo { get; set; }

        public void UpdateResponse(bool downloaded, SmartDriverPackageInfo packageInfo, string message = "")
        {
            UpdateResponse(downloaded ? PsdrInstallResult.Success : PsdrInstallResult.DriverDownloadFailed, message);
            PackageInfo = packageInfo;
        }
    }

    public class PsdrInstallDXPResponse : PsdrResponse<PsdrInstallDXPResult>
    {
        public string TimeElapsed { get; set; }

        public TelemetryDriverData TelemetryDriverData { get; set; } = new TelemetryDriverData();
    }

    /// <summary>The Wi-Fi network category answers share their result codes.</summary>
    public abstract class PsdrNwCategoryResponse : PsdrResponse<PsdrNetworkCategoryResult>
    {
        public void UpdateNwCategoryResponse(PsdrNetworkCategoryResult result, string message)
        {
            UpdateResponse(result, message);
        }

        public void UpdateNwCategoryResponse(Exception exception)
        {
            UpdateResponse(exception);
        }

        public void UpdateNwCategoryResponse(UacResponse uacResponse)
        {
            UpdateResponse(uacResponse);
        }
    }

    public class PsdrGetNwCategoryResponse : PsdrNwCategoryResponse
    {
        public PsdrWifiNetworkCategory Category { get; set; }
    }

    public class PsdrSetNwCategoryResponse : PsdrNwCategoryResponse
    {
    }

    public class PsdrGetWiFiPassphraseResponse : PsdrResponse<PsdrGetWirelessPassphraseResult>
    {
        public string Passphrase { get; set; }

        public void UpdateResponse(PsdrGetWirelessPassphraseResult result, string passphrase, string message)
        {
            UpdateResponse(result, message);
            Passphrase = passphrase;
        }
    }

    public class PsdrUserTypeResponse : PsdrResponse<PsdrGetUserTypeResult>
    {
        public UserType UserType { get; set; }

        public void UpdateResponse(PsdrGetUserTypeResult result, UserType userType)
        {
            UpdateResponse(result);
            UserType = userType;
        }
    }

    /// <summary>How often, and when, the connectivity check of a queue ran.</summary>
    public class PsdrPerformICCCheckResponse : PsdrResponse<PsdrPerformICCCheckRunCountResult>
    {
        public int PerformICCCheckRunCount { get; set; }

        public string PerformICCCheckRunDate { get; set; } = "unknown";

        public void UpdateResponse(PsdrPerformICCCheckRunCountResult result, int runCount, string runDate)
        {
            UpdateResponse(result);
            PerformICCCheckRunCount = runCount;
            PerformICCCheckRunDate = runDate;
        }
    }
}
