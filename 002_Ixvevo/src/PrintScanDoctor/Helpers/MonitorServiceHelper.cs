/*
 * Runs scheduled-task maintenance behind two gates that every method checks in the same order:
 * diagnostics must be supported, then the service must be running elevated. Apart from
 * IsAppInstalled, each method reports its outcome by writing to a response object instead of
 * throwing. Exceptions from TaskSchedulerUtil are caught and recorded on that response. All
 * TaskSchedulerUtil work runs under one shared lock, so concurrent callers are serialized.
 */
using System;
using System.Collections.Generic;
using System.Security;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Security.Permissions;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    static class MonitorServiceHelper
    {
        /// <summary>
        /// Shared by every method, so only one task-scheduler operation runs at a time across all
        /// callers.
        /// </summary>
        private static readonly object lockObj = new object();

        internal static void RegisterMonitorService(PsdrRegisterMonitorResponse response)
        {
            LoggerUtil.LogEntry();
            // The support check comes before the elevation check, so an unsupported system reports
            // DiagnosticsNotSupported even when it is also not elevated.
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrRegisterMonitorResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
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
                    TaskSchedulerUtil.RegisterScheduledTask();
                    // Success is recorded only when registration returns normally; if it throws,
                    // this line is skipped and the catch records the exception instead.
                    response.UpdateResponse(PsdrRegisterMonitorResult.Success, "Success");
                }
                catch (Exception exception)
                {
                    response.UpdateResponse(exception);
                }
            }
            LoggerUtil.LogExit();
        }

        internal static void UnregisterMonitorService(PsdrUnregisterMonitorResponse response, bool stopTheTask)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrUnregisterMonitorResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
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
                    // The utility also receives the response and stopTheTask. Success is written
                    // only after the call returns without throwing.
                    TaskSchedulerUtil.UnRegisterScheduledTask(response, stopTheTask);
                    response.UpdateResponse(PsdrUnregisterMonitorResult.Success, "Success");
                }
                catch (Exception exception)
                {
                    response.UpdateResponse(exception);
                }
            }
            LoggerUtil.LogExit();
        }

        internal static void GetTaskProperties(PsdrGetTaskPropertiesResponse response, string taskName)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrGetTaskPropertiesResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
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
                    // The task name and the response go to the utility, and Success follows only
                    // if the query did not throw.
                    TaskSchedulerUtil.GetTaskProperties(response, taskName);
                    response.UpdateResponse(PsdrGetTaskPropertiesResult.Success, "Success");
                }
                catch (Exception exception)
                {
                    response.UpdateResponse(exception);
                }
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Returns one response per element of the "taskList" array. A gate failure or unparsable
        /// input yields a single-element list instead. For example, input
        /// {"taskList":[{"taskName":"A"},{"taskName":"B"}]} where B fails gives [A: Success, B:
        /// exception details].
        /// </summary>
        internal static List<PsdrCreateOrUpdateTaskResponse> CreateOrUpdateScheduledTasks(string taskArrayJson)
        {
            LoggerUtil.LogEntry();
            List<PsdrCreateOrUpdateTaskResponse> responseArray = new List<PsdrCreateOrUpdateTaskResponse>();
            // This first object is used only for the gate and parse failures; each task in the
            // loop gets its own fresh object.
            PsdrCreateOrUpdateTaskResponse response = new PsdrCreateOrUpdateTaskResponse();
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                // The task name is empty because no task was processed yet.
                response.UpdateResponse("", PsdrCreateOrUpdateTaskResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
                responseArray.Add(response);
                return responseArray;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrServiceHelper.GetUACResponse());
                responseArray.Add(response);
                return responseArray;
            }

            lock (lockObj)
            {
                JArray scheduledTasks = default;
                try
                {
                    // Malformed JSON, a missing "taskList" key (the indexer yields null) or a
                    // non-array value all throw here. They are reported as one InternalError
                    // entry.
                    JObject tasks = JObject.Parse(taskArrayJson);
                    scheduledTasks = tasks["taskList"].ToObject<JArray>();
                }
                catch (Exception exception)
                {
                    response.UpdateResponse("", PsdrCreateOrUpdateTaskResult.InternalError, exception.Message);
                    responseArray.Add(response);
                    return responseArray;
                }

                // An empty taskList array produces an empty result list, with no error entry.
                foreach (var scheduledTask in scheduledTasks)
                {
                    // A new object per task keeps earlier tasks' outcomes from being overwritten.
                    response = new PsdrCreateOrUpdateTaskResponse();
                    try
                    {
                        // Each element is passed on as its own JSON text. A failure here is
                        // recorded for that task only, and the loop continues with the next one.
                        TaskSchedulerUtil.CreateOrUpdateTask(scheduledTask.ToString());
                        // If the element has no taskName, the indexer yields null and the
                        // resulting exception is recorded by the catch below.
                        response.UpdateResponse(scheduledTask["taskName"].ToString(), PsdrCreateOrUpdateTaskResult.Success, "Success");
                    }
                    catch (Exception exception)
                    {
                        response.UpdateResponse(exception);
                    }
                    responseArray.Add(response);
                }
            }
            LoggerUtil.LogExit();
            return responseArray;
        }

        /// <summary>
        /// Unknown is returned whenever either gate fails or the check throws. Errors are only
        /// logged, since there is no response object to carry them.
        /// </summary>
        internal static PsdrBoolResult IsAppInstalled(string appFamilyName)
        {
            LoggerUtil.LogEntry();
            PsdrBoolResult psdrBoolResult = PsdrBoolResult.Unknown;
            if (!PsdrServiceHelper.CanRunDiagnostics() || !PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                return psdrBoolResult;
            }

            lock (lockObj)
            {
                try
                {
                    psdrBoolResult = TaskSchedulerUtil.IsAppInstalled(appFamilyName);
                }
                catch (Exception exception)
                {
                    LoggerUtil.LogException(exception);
                }
            }
            LoggerUtil.LogExit();
            return psdrBoolResult;
        }

        /// <summary>
        /// Uses the same gates and lock as the other methods, and reports through the unregister
        /// response type.
        /// </summary>
        internal static void UnInstallNTServiceAndMonitor(PsdrUnregisterMonitorResponse response)
        {
            LoggerUtil.LogEntry();
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.UpdateResponse(PsdrUnregisterMonitorResult.DiagnosticsNotSupported, "Diagnostics is not supported on this system.");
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
                    TaskSchedulerUtil.UnInstallNTServiceAndMonitor();
                    response.UpdateResponse(PsdrUnregisterMonitorResult.Success, "Success");
                }
                catch (Exception exception)
                {
                    response.UpdateResponse(exception);
                }
            }
            LoggerUtil.LogExit();
        }
    }
}
