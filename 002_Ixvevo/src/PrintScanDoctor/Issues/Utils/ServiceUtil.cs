/*
 * Checks, starts, stops and configures Windows services by name through the asynchronous NT
 * service helper, blocking on each call. The ensure methods read the service state first and call
 * StartService only when that state is not ENServiceRunning. The general one also sets the startup
 * type to Automatic first whenever it is anything else. The status and startup-type getters return
 * raw UInt64 codes that callers compare with NTServiceState and ServiceStartMode values.
 */
using System;
using System.ServiceProcess;
using System.Threading.Tasks;

using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.JsonObjects;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    class ServiceUtil
    {
        #region Spooler Service
        /// <summary>
        /// The out parameter always receives the status read before any start attempt, so callers
        /// can tell whether the service had to be started. Unlike EnsureServiceisRunning, this
        /// leaves the startup type unchanged.
        /// </summary>
        public static bool EnsureSpoolerRunning(out ulong spoolerServiceStatus)
        {
            LoggerUtil.LogEntry();
            spoolerServiceStatus = GetServiceStatus("Spooler");

            if (Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.NTServiceState.ENServiceRunning != spoolerServiceStatus)
            {
                LoggerUtil.LogInfo("Starting the spooler.");

                // When a start is needed, StartService's result becomes the return value, and this
                // path returns without writing an exit log entry.
                return StartService("Spooler");
            }

            LoggerUtil.LogExit();
            return true;
        }
        #endregion

        #region Core Service API's
        /// <summary>
        /// Returns true right away when the service is already running; otherwise the result is
        /// whatever StartService reports.
        /// </summary>
        public static bool EnsureServiceisRunning(string serviceName)
        {
            LoggerUtil.LogEntry($"serviceName={serviceName}");

            ulong serviceStatus = 0;

            bool isRunning = true;

            serviceStatus = GetServiceStatus(serviceName);
            if (Ixvevo.Bridge.Client.SDKs.WindowsNTSDK.NTServiceState.ENServiceRunning != serviceStatus)
            {
                //check the service startup type
                UInt64 serviceStartupType = GetServiceStartupType(serviceName);
                LoggerUtil.LogInfo($"Get GetServiceStartupType={serviceStartupType}");

                // ServiceStartMode.Automatic is 2, so a service reporting 3 (Manual) or 4
                // (Disabled) is switched to 2 before the start attempt.
                if (serviceStartupType != (UInt64)ServiceStartMode.Automatic)
                {
                    bool setResult = SetServiceStartupType(serviceName, (UInt64)ServiceStartMode.Automatic);
                    // A failed startup-type change is only logged, and the start is still
                    // attempted.
                    LoggerUtil.LogInfo($"Set service start type, status={setResult}");
                }

                isRunning = StartService(serviceName);
            }

            LoggerUtil.LogExit($"isRunning={isRunning}");
            return isRunning;

        }

        /// <summary>
        /// The raw state code is returned without interpretation; callers compare it with
        /// NTServiceState.ENServiceRunning.
        /// </summary>
        public static UInt64 GetServiceStatus(string serviceName)
        {
            LoggerUtil.LogEntry($"serviceName={serviceName}");

            UInt64 serviceState = 0;

            // The Wait blocks the caller until the helper finishes, and any failure surfaces from
            // Wait as an AggregateException instead of a false return.
            Task<ulong> t = Task.Run(async () => await WindowsNTHelper.GetNTServiceStatusAsync(serviceName));
            t.Wait();
            serviceState = t.Result;

            LoggerUtil.LogExit($"serviceState={serviceState}");
            return serviceState;
        }

        public static bool StartService(string serviceName)
        {
            LoggerUtil.LogEntry($"serviceName={serviceName}");

            bool retValue = false;

            Task<bool> t = Task.Run(async () => await WindowsNTHelper.StartNTServiceAsync(serviceName));
            t.Wait();
            retValue = t.Result;

            LoggerUtil.LogExit($"retValue={retValue}");
            return retValue;
        }

        /// <summary>
        /// The initial true is always overwritten by the helper's result.
        /// </summary>
        public static bool StopService(string serviceName)
        {
            LoggerUtil.LogEntry($"serviceName={serviceName}");

            bool result = true;

            Task<bool> t = Task.Run(async () => await WindowsNTHelper.StopNTServiceAsync(serviceName));
            t.Wait();
            result = t.Result;

            LoggerUtil.LogExit($"result={result}");
            return result;
        }
        #endregion

        #region Service Startup API's

        /// <summary>
        /// The returned code uses the same numbering as ServiceStartMode, which is what lets
        /// EnsureServiceisRunning compare it with the Automatic cast.
        /// </summary>
        public static UInt64 GetServiceStartupType(string serviceName)
        {
            LoggerUtil.LogEntry($"serviceName={serviceName}");

            UInt64 retValue = 0;

            Task<ulong> t = Task.Run(async () => await WindowsNTHelper.GetNTServiceStartupTypeAsync(serviceName));
            t.Wait();
            retValue = t.Result;

            LoggerUtil.LogExit($"retValue={retValue}");
            return retValue;
        }

        /// <summary>
        /// The code is passed to the helper unchanged, so callers cast a ServiceStartMode value to
        /// UInt64, as EnsureServiceisRunning does.
        /// </summary>
        public static bool SetServiceStartupType(string serviceName, UInt64 serviceStartupType)
        {
            LoggerUtil.LogEntry($"serviceName={serviceName}, serviceStartupType={serviceStartupType}");

            bool retValue = false;

            Task<bool> t = Task.Run(async () => await WindowsNTHelper.SetNTServiceStartupTypeAsync(serviceName, serviceStartupType));
            t.Wait();
            retValue = t.Result;

            LoggerUtil.LogExit($"retValue={retValue}");
            return retValue;
        }
        #endregion

    }
}
