using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.Enums;
using Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// The elevated service the Bridge talks to: whether it runs, its version, starting it (which
    /// asks the user to elevate), and the timing of the library's calls.
    /// </summary>
    internal static class PsdrServiceHelper
    {
        /// <summary>Windows service name of the elevated service.</summary>
        internal const string PsdrServiceName = "PsdrElevatedService";

        private static UacResponse lastUacResponse = UacResponse.Accepted;

        /// <summary>Diagnostics run where the elevated service is installed and no older than
        /// this library (major and minor version).</summary>
        internal static bool CanRunDiagnostics()
        {
            LoggerUtil.LogEntry();
            Version library = Assembly.GetExecutingAssembly().GetName().Version;
            bool canRun = TryGetServiceStatus(out _) && Version.TryParse(GetNTServiceVersion(), out Version service)
                && service >= new Version(library.Major, library.Minor);
            LoggerUtil.LogExit($"canRun={canRun}");
            return canRun;
        }

        internal static bool IsPsdrServiceRunning()
        {
            return TryGetServiceStatus(out ulong status) && status == NTServiceState.ENServiceRunning;
        }

        /// <summary>The library's version.</summary>
        internal static string GetVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>The elevated service's version, as its endpoint reports it.</summary>
        internal static string GetNTServiceVersion()
        {
            return WindowsRegistryHelper.ServerInfo.Version;
        }

        /// <summary>
        /// Starts the elevated service; Windows asks the user to elevate, and a declined or
        /// unanswered prompt is kept for GetUACResponse.
        /// </summary>
        internal static StartPSDrNTServiceResult StartPSDrNTServiceInElevatedMode()
        {
            LoggerUtil.LogEntry();
            StartPSDrNTServiceResult result = StartPSDrNTServiceResult.FailedInternalError;
            try
            {
                lastUacResponse = UacResponse.Accepted;
                Task<bool> task = Task.Run(async () => await WindowsNTHelper.StartNTServiceAsync(PsdrServiceName));
                task.Wait();
                result = task.Result ? StartPSDrNTServiceResult.Success : StartPSDrNTServiceResult.FailedInternalError;
            }
            catch (AggregateException ae) when (ae.InnerException.HResult == WindowsNTServiceErrors.ElevationDeclinedError)
            {
                lastUacResponse = UacResponse.Declined;
                result = StartPSDrNTServiceResult.UserDeclinedUAC;
            }
            catch (AggregateException ae) when (ae.InnerException.HResult == WindowsNTServiceErrors.ElevationTimeoutError)
            {
                lastUacResponse = UacResponse.Timeout;
                result = StartPSDrNTServiceResult.OperationTimedout;
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        internal static bool EnsurePsdrServiceIsRunningInElevatedMode()
        {
            return IsPsdrServiceRunning() || StartPSDrNTServiceInElevatedMode() == StartPSDrNTServiceResult.Success;
        }

        /// <summary>The answer to the last elevation prompt.</summary>
        internal static UacResponse GetUACResponse()
        {
            return lastUacResponse;
        }

        internal static Stopwatch StartTimer()
        {
            return Stopwatch.StartNew();
        }

        /// <summary>"TimeElapsed_&lt;milliseconds&gt;" of the stopped timer.</summary>
        internal static string StopTimerAndGetTimeElapsed(Stopwatch timer)
        {
            timer.Stop();
            return GetTimeElapsedString((int)timer.ElapsedMilliseconds);
        }

        internal static string GetTimeElapsedString(int milliseconds)
        {
            return "TimeElapsed_" + milliseconds;
        }

        private static bool TryGetServiceStatus(out ulong status)
        {
            status = 0;
            try
            {
                Task<ulong> task = Task.Run(async () => await WindowsNTHelper.GetNTServiceStatusAsync(PsdrServiceName));
                task.Wait();
                status = task.Result;
                return true;
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                return false;
            }
        }
    }
}
