/*
 * Builds JSON request strings that describe scheduled-task operations and passes them to the
 * PsdrHelper bridge, blocking on each async call until it finishes. Registration merges a shared
 * common-settings object with per-task name, URI and trigger keys for two tasks. Unregistration
 * builds matching removal requests for the same two tasks and then deletes their folder.
 * Caller-supplied JSON goes through CreateOrUpdateTask, which fills default keys and checks
 * required keys and 0/-1 flag values before sending. Other helpers read task properties back,
 * check whether an app is installed and compare a saved day string with today.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Stateless static helper: the folder hierarchy, task names and URIs are repeated literals in
    /// several methods, so a rename has to be made in each of them (GetTaskRegInfoJson, the common
    /// settings, the unregister settings, GetTaskPropertiesJsonString and the folder delete) or
    /// lookups and removals will miss the registered tasks.
    /// </summary>
    static class TaskSchedulerUtil
    {
        /// <summary>
        /// Returns a local-time start boundary between 8:00 and 19:59 on the next day, using
        /// minute-level random spread so separate callers don't all fire at the same moment.
        /// </summary>
        private static string GetTaskStartBoundry()
        {
            // pick a random number specifically here - dont move to class data members.
            Random randomGen = new Random();

            // find the current day and add 8 hours to determine when the next day starts from 8 AM
            DateTime today = DateTime.Now;
            // Only the hour is normalised; minutes and seconds are kept. Example: at 14:37:12 it
            // adds 24 - 14 + 8 = 18 hours, giving 08:37:12 the next day.
            DateTime todayNextDayFrom8AM = today.AddHours(24 - today.Hour + 8);

            // add a designated random minutes to the time to distribute the monitor
            //  invokation time across the span of 12 hours from the 8th hour
            today = todayNextDayFrom8AM.AddMinutes(randomGen.Next(720));

            // Sortable local time with no offset or time zone suffix.
            return today.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        /// <summary>
        /// Takes caller JSON, fills missing defaults, derives the task URI, validates and returns
        /// the re-serialised text that CreateOrUpdateTask sends.
        /// </summary>
        private static string GetCreateOrUpdateTaskJsonString(string taskInfo)
        {
            LoggerUtil.LogEntry("CreateOrUpdate task JSON request: " + taskInfo);

            // Malformed JSON throws here, before the try block, so it reaches the caller unlogged.
            JObject taskInformationObject = JObject.Parse(taskInfo);

            try
            {
                // The ?? only replaces a key that is absent, so a folder or logon type supplied by
                // the caller is kept.
                taskInformationObject["taskFolderHierarchy"] = taskInformationObject["taskFolderHierarchy"] ?? "HP\\HP Print Scan Doctor";
                taskInformationObject["principalLogonType"] = taskInformationObject["principalLogonType"] ?? 4;

                // URI is always recomputed from folder and name. Example: folder "A\\B" and name
                // "T" give "A\\B\\T". Any caller-supplied taskUri and groupId are overwritten.
                taskInformationObject["taskUri"] = taskInformationObject["taskFolderHierarchy"] + "\\" + taskInformationObject["taskName"];
                taskInformationObject["groupId"] = "BUILTIN\\Users";
            }
            catch (Exception e)
            {
                // Errors while filling defaults are logged and swallowed, so the validation below
                // still runs and reports missing keys.
                LoggerUtil.LogException(e);
            }

            // Validate the string parameters for the JSON data
            ValidateStringParameters(taskInformationObject);

            // Validate the variant bool parameters for the JSON data
            ValidateVariantBoolParameters(taskInformationObject);

            // Re-serialising after the edits means the returned string carries the defaults and
            // derived keys.
            taskInfo = taskInformationObject.ToString();

            LoggerUtil.LogExit("Updated JSON request with mandatory keys: " + taskInfo);

            return taskInfo;
        }

        /// <summary>
        /// Throws a plain Exception naming the first missing key. taskName and operationOnTask are
        /// always required.
        /// </summary>
        private static void ValidateStringParameters(JObject jObject)
        {
            if (jObject["taskName"] == null)
            {
                throw new Exception("\"" + "taskName" + "\" key is not present");
            }
            if (jObject["operationOnTask"] == null)
            {
                throw new Exception("\"" + "operationOnTask" + "\" key is not present");
            }

            // A value that can't convert to int throws here.
            int operationOnTask = jObject["operationOnTask"].Value<int>();

            // execActionPath is required only for the create operation; other operations may omit
            // it.
            if (operationOnTask == (int)PsdrTaskOperation.Create && jObject["execActionPath"] == null)
            {
                throw new Exception("\"" + "execActionPath" + "\" key is not present");
            }
        }

        private static void ValidateVariantBoolParameters(JObject jObject)
        {
            // Keys must match the exact spellings the builders use, for example
            // "idleSettingRestartOnIdle" (singular) next to "idleSettingsStopOnIdleEnd"; a
            // misspelled entry is silently never checked.
            List<string> variantBoolKeyList = new List<string>() {  "allowDemandStart", "allowHardTerminate", "appUninstallTriggerEnabled",
                                                                    "disallowStartIfOnBatteries", "idleSettingRestartOnIdle", "idleSettingsStopOnIdleEnd",
                                                                    "logonTriggerEnabled", "networkConnectTriggerEnabled", "portChangeTriggerEnabled",
                                                                    "runOnlyIfIdle", "runOnlyIfNetworkAvailable", "startWhenAvailable",
                                                                    "stopIfGoingOnBatteries", "timeTriggerEnabled", "wakeToRun"};

            foreach (string jsonKey in variantBoolKeyList)
            {
                // Absent keys are skipped, so only supplied flags are checked.
                if (jObject[jsonKey] != null)
                {
                    IsValidVariantBool(jObject[jsonKey].Value<int>(), jsonKey);
                }
            }
        }

        /// <summary>
        /// Enforces the COM VARIANT_BOOL convention (-1 true, 0 false). It returns nothing and
        /// signals an invalid value only by throwing, so 1 is rejected.
        /// </summary>
        private static void IsValidVariantBool(int variant, string jsonKey)
        {
            LoggerUtil.LogInfo(string.Format("Validating JSON key value for variant bool. Key = {0}, Value = {1}", jsonKey, variant));

            if (!variant.Equals(-1) && !variant.Equals(0))
            {
                throw new Exception("\"" + jsonKey + "\" key has an invalid value. Possible values are 0 or -1 ");
            }
        }

        /// <summary>
        /// Order sets registration order: Task1 is sent before Task2.
        /// </summary>
        private static List<string> GetCreateTaskJsonList()
        {
            List<string> createTaskJsonList = new List<string>();
            createTaskJsonList.Add(CreateTask1JsonConfig());
            createTaskJsonList.Add(CreateTask2JsonConfig());

            return createTaskJsonList;
        }

        /// <summary>
        /// Maps the internal ids "Task1" and "Task2" to task name and URI. Any other id yields an
        /// empty object, and the merged request would then carry no name or URI.
        /// </summary>
        private static JObject GetTaskRegInfoJson(string taskId)
        {
            LoggerUtil.LogInfo("Get task registration info for TaskId = " + taskId);

            JObject taskRegInfoJson = new JObject();
            if ("Task1" == taskId)
            {
                taskRegInfoJson["taskName"] = "Printer Health Monitor";
                // URI must equal the common folder hierarchy plus "\\" plus taskName, matching the
                // derivation used by the create/update and property paths.
                taskRegInfoJson["taskUri"] = "HP\\HP Print Scan Doctor\\Printer Health Monitor";
            }
            else if ("Task2" == taskId)
            {
                taskRegInfoJson["taskName"] = "Printer Health Monitor Logon";
                taskRegInfoJson["taskUri"] = "HP\\HP Print Scan Doctor\\Printer Health Monitor Logon";
            }

            return taskRegInfoJson;
        }

        /// <summary>
        /// A new object is built on each call, so merging it into one task's request can't leak
        /// edits into another's. Flags use 0/-1, and PT72H is an ISO 8601 duration of 72 hours.
        /// </summary>
        private static JObject GetTaskCommonSettingsJson()
        {
            JObject taskCommonSettings = new JObject()
            {
                ["operationOnTask"] = (int)PsdrTaskOperation.Create,
                ["registrationInfoAuthorName"] = "HP Inc.",
                ["taskFolderHierarchy"] = "HP\\HP Print Scan Doctor",
                ["execActionPath"] = "C:\\Program Files\\HPPrintScanDoctor\\HPPrinterHealthMonitor.exe",
                ["principalLogonType"] = 4,
                ["groupId"] = "BUILTIN\\Users",
                ["disallowStartIfOnBatteries"] = 0,
                ["stopIfGoingOnBatteries"] = 0,
                ["wakeToRun"] = -1,
                ["runOnlyIfNetworkAvailable"] = 0,
                ["allowDemandStart"] = -1,
                ["startWhenAvailable"] = -1,
                ["taskExecutionTimeLimit"] = "PT72H",
                ["allowHardTerminate"] = -1
            };

            return taskCommonSettings;
        }

        /// <summary>
        /// Request JSON for the time-, event- and network-triggered task. Registration info and
        /// common settings share no keys, so their merge order doesn't matter; the assignments
        /// below add the per-task keys.
        /// </summary>
        private static string CreateTask1JsonConfig()
        {
            JObject task1TaskInfoJson = new JObject();
            task1TaskInfoJson.Merge(GetTaskRegInfoJson("Task1"));
            task1TaskInfoJson.Merge(GetTaskCommonSettingsJson());

            task1TaskInfoJson["registrationInfoDescription"] = "HP Printer Health Monitor.";
            task1TaskInfoJson["timeTriggerId"] = "TimeTrigger1";
            task1TaskInfoJson["timeTriggerEnabled"] = -1;
            task1TaskInfoJson["timeTriggerStartBoundary"] = GetTaskStartBoundry(); // This runs at a random time within 12 hours from the next day 8 AM irrespective of when this is called.
            task1TaskInfoJson["timeTriggerEndBoundary"] = "2040-01-01T12:00:00";
            task1TaskInfoJson["timeTriggerExecutionTimeLimit"] = "PT1H";
            // Repeats every 24 hours from the randomised start boundary, with up to 10 more
            // minutes of random delay per run.
            task1TaskInfoJson["timeTriggerRepetitionInterval"] = "PT24H";
            task1TaskInfoJson["timeTriggerRepetitionDuration"] = "";
            task1TaskInfoJson["timeTriggerRandomDelay"] = "PT10M";

            string appInstallXpath = string.Empty;
            // One timestamp is captured so all three event triggers share the same start boundary,
            // the moment this request is built.
            string taskTriggerRegisterBoundary = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            task1TaskInfoJson["appUninstallTriggerId"] = "AppUninstall";
            task1TaskInfoJson["appUninstallTriggerEnabled"] = -1;
            task1TaskInfoJson["appUninstallTriggerStartBoundary"] = taskTriggerRegisterBoundary;
            task1TaskInfoJson["appUninstallTriggerEndBoundary"] = "2040-01-01T12:00:00";
            task1TaskInfoJson["appUninstallTriggerExecutionTimeLimit"] = "PT1H";
            task1TaskInfoJson["appUninstallTriggerRepetitionInterval"] = "";
            task1TaskInfoJson["appUninstallTriggerRepetitionDuration"] = "";
            task1TaskInfoJson["appUninstallTriggerDelay"] = "PT1S";
            // Event-log XPath QueryList: it selects events on one channel by provider, level,
            // task, keyword bit, event id and two EventData fields. Values are spliced between
            // single quotes.
            task1TaskInfoJson["appUninstallTriggerSubscription"] = "<QueryList><Query Id='0' Path='Microsoft-Windows-AppXDeploymentServer/Operational'>" +
                                                                                               "<Select Path='Microsoft-Windows-AppXDeploymentServer/Operational'>*[System[Provider[@Name='Microsoft-Windows-AppXDeployment-Server'] and " +
                                                                                               "(Level = 4 or Level = 0) and Task = 3 and (band(Keywords, 1)) and (EventID = 400)]] " +
                                                                                               "and *[EventData[Data[@Name='PackageFullName'] = '" + appInstallXpath + "' and " +
                                                                                               "Data[@Name='DeploymentOperation'] = '2']]" + "</Select></Query></QueryList>";

            task1TaskInfoJson["networkConnectTriggerId"] = "NetworkConnect";
            task1TaskInfoJson["networkConnectTriggerEnabled"] = -1;
            task1TaskInfoJson["networkConnectTriggerStartBoundary"] = taskTriggerRegisterBoundary;
            task1TaskInfoJson["networkConnectTriggerEndBoundary"] = "2040-01-01T12:00:00";
            task1TaskInfoJson["networkConnectTriggerExecutionTimeLimit"] = "PT1H";
            task1TaskInfoJson["networkConnectTriggerRepetitionInterval"] = "";
            task1TaskInfoJson["networkConnectTriggerRepetitionDuration"] = "";
            // Subscribes to a network-profile channel event whose EventData "State" field equals
            // '1'.
            task1TaskInfoJson["networkConnectTriggerSubscription"] = "<QueryList><Query Id='0' Path='Microsoft-Windows-NetworkProfile/Operational'>" +
                                                                                                 "<Select Path='Microsoft-Windows-NetworkProfile/Operational'>*[System[Provider[@Name='Microsoft-Windows-NetworkProfile'] and EventID = 10000]] " +
                                                                                                 "and *[EventData[Data[@Name='State'] = '1']]" + "</Select></Query></QueryList>";

            task1TaskInfoJson["portChangeTriggerId"] = "PortChange";
            task1TaskInfoJson["portChangeTriggerEnabled"] = -1;
            task1TaskInfoJson["portChangeTriggerStartBoundary"] = taskTriggerRegisterBoundary;
            task1TaskInfoJson["portChangeTriggerEndBoundary"] = "2040-01-01T12:00:00";
            task1TaskInfoJson["portChangeTriggerExecutionTimeLimit"] = "PT1H";
            task1TaskInfoJson["portChangeTriggerRepetitionInterval"] = "";
            task1TaskInfoJson["portChangeTriggerRepetitionDuration"] = "";
            // The doubled backslash in the C# literal becomes a single backslash in the XPath
            // value compared with MatchingDeviceId.
            task1TaskInfoJson["portChangeTriggerSubscription"] = "<QueryList><Query Id='0' Path='Microsoft-Windows-Kernel-PnP/Configuration'>" +
                                                                                               "<Select Path='Microsoft-Windows-Kernel-PnP/Configuration'>*[System[Provider[@Name = 'Microsoft-Windows-Kernel-PnP'] and(EventID = 400)]] " +
                                                                                               " and *[EventData[Data[@Name='MatchingDeviceId'] = '" + "PRINTENUM\\LocalPrintQueue" + "']]</Select></Query></QueryList>";

            // This task runs regardless of idle state. Task2 sets the opposite, so these keys
            // can't move into the common settings.
            task1TaskInfoJson["runOnlyIfIdle"] = 0;
            task1TaskInfoJson["idleSettingsWaitTimeout"] = "";
            task1TaskInfoJson["idleSettingsIdleDuration"] = "";
            task1TaskInfoJson["idleSettingRestartOnIdle"] = 0;
            task1TaskInfoJson["idleSettingsStopOnIdleEnd"] = 0;

            LoggerUtil.LogInfo("Generated JSON configuration for creating taskId = Task1");
            return task1TaskInfoJson.ToString();
        }

        /// <summary>
        /// Request JSON for the logon-triggered task. It shares the common settings with Task1 but
        /// has a single logon trigger.
        /// </summary>
        private static string CreateTask2JsonConfig()
        {
            JObject taskInfoJson = new JObject();
            taskInfoJson.Merge(GetTaskRegInfoJson("Task2"));
            taskInfoJson.Merge(GetTaskCommonSettingsJson());

            taskInfoJson["registrationInfoDescription"] = "HP Printer Health Monitor Logon Task.";
            taskInfoJson["logonTriggerId"] = "Logon";
            taskInfoJson["logonTriggerEnabled"] = -1;
            // Logon trigger becomes active from the moment this request is built.
            taskInfoJson["logonTriggerStartBoundary"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
            taskInfoJson["logonTriggerEndBoundary"] = "2040-01-01T12:00:00";
            taskInfoJson["logonTriggerExecutionTimeLimit"] = "PT1H";
            taskInfoJson["logonTriggerRepetitionInterval"] = "";
            taskInfoJson["logonTriggerRepetitionDuration"] = "";
            taskInfoJson["logonTriggerUserId"] = "";

            // Runs only when idle: Task Scheduler waits up to 24 hours (PT24H) for 15 minutes
            // (PT15M) of idle time.
            taskInfoJson["runOnlyIfIdle"] = -1;
            taskInfoJson["idleSettingsWaitTimeout"] = "PT24H";
            taskInfoJson["idleSettingsIdleDuration"] = "PT15M";
            taskInfoJson["idleSettingRestartOnIdle"] = 0;
            taskInfoJson["idleSettingsStopOnIdleEnd"] = 0;

            LoggerUtil.LogInfo("Generated JSON configuration for creating taskId = Task2");
            return taskInfoJson.ToString();
        }

        /// <summary>
        /// stopTask is sent as -1 or 0 to keep the same VARIANT_BOOL convention as the other flags.
        /// </summary>
        private static JObject GetUnregisterTaskCommonSettingsJson(bool stopTheTask)
        {
            JObject unregisterTaskCommonSettings = new JObject()
            {
                ["stopTask"] = stopTheTask ? -1 : 0,
                ["taskFolderHierarchy"] = "HP\\HP Print Scan Doctor",
                ["operationOnTask"] = (int)PsdrTaskOperation.Unregister
            };

            return unregisterTaskCommonSettings;
        }

        /// <summary>
        /// Builds one unregister request for Task1 and then one for Task2, each being that task's
        /// name and URI merged with the unregister settings.
        /// </summary>
        static List<string> GetUnregisterTaskJsonString(bool stopTheTask)
        {
            List<string> taskUnregisterMessages = new List<string>();

            JObject unregisterInformation = GetTaskRegInfoJson("Task1");
            unregisterInformation.Merge(GetUnregisterTaskCommonSettingsJson(stopTheTask));
            taskUnregisterMessages.Add(unregisterInformation.ToString());

            unregisterInformation = null;
            unregisterInformation = GetTaskRegInfoJson("Task2");
            unregisterInformation.Merge(GetUnregisterTaskCommonSettingsJson(stopTheTask));
            taskUnregisterMessages.Add(unregisterInformation.ToString());

            LoggerUtil.LogInfo("Generated JSON query for unregistering scheduled tasks.");

            return taskUnregisterMessages;
        }

        /// <summary>
        /// Definitions from the builders are sent without the defaulting and validation that
        /// CreateOrUpdateTask applies. A failure on the first task throws out of Wait as an
        /// AggregateException, so the second task is not registered and the exit log is skipped.
        /// </summary>
        public static void RegisterScheduledTask()
        {
            LoggerUtil.LogEntry(' ');

            List<string> createTaskJsonList = GetCreateTaskJsonList();

            if (createTaskJsonList != null)
            {
                foreach (string taskInfoJson in createTaskJsonList)
                {
                    // Running the async call on the thread pool and blocking with Wait makes
                    // registration synchronous; each task finishes before the next starts.
                    Task.Run(async () => { return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.CreateOrUpdateTaskAsync(taskInfoJson); }).Wait();
                }
            }
            LoggerUtil.LogExit("Task Registration successful.");
        }

        /// <summary>
        /// Each task removal is attempted independently: a failure is logged and the loop moves on
        /// to the next. The folder is deleted after both attempts.
        /// </summary>
        public static void UnRegisterScheduledTask(PsdrUnregisterMonitorResponse response, bool stopTheTask)
        {
            LoggerUtil.LogEntry(' ');

            List<string> taskUnregisterMessages = GetUnregisterTaskJsonString(stopTheTask);

            if (taskUnregisterMessages != null)
            {
                foreach (string taskUnRegisterInfoMessage in taskUnregisterMessages)
                {
                    try
                    {
                        Task.Run(async () =>
                        { 
                            return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.UnRegisterScheduledTaskAsync(taskUnRegisterInfoMessage); 
                        }).Wait();
                    }
                    catch(Exception e)
                    {
                        LoggerUtil.LogException(e);
                    }
                }
            }

            // A failure here is not caught, so it propagates to the caller after any per-task
            // errors were logged.
            DeleteTaskFolder("HP\\HP Print Scan Doctor");

            LoggerUtil.LogExit("Task Unregistration successful.");
        }

        /// <summary>
        /// Query request for a task's properties. Folder, logon type, URI and group are filled the
        /// same way as in GetCreateOrUpdateTaskJsonString, so the task is found under the path it
        /// was registered with.
        /// </summary>
        static string GetTaskPropertiesJsonString(string taskName)
        {
            JObject taskProperties = new JObject();

            taskProperties["taskName"] = taskName;
            taskProperties["taskFolderHierarchy"] = "HP\\HP Print Scan Doctor";
            taskProperties["operationOnTask"] = (int)PsdrTaskOperation.GetTaskProperties;
            taskProperties["principalLogonType"] = 4;

            taskProperties["taskUri"] = taskProperties["taskFolderHierarchy"] + "\\" + taskProperties["taskName"];
            taskProperties["groupId"] = "BUILTIN\\Users";

            LoggerUtil.LogInfo("Generated JSON query for GetTaskPropertiesJsonString.");

            return taskProperties.ToString();
        }

        /// <summary>
        /// True only when the saved string exactly equals today's date in dd/MM/yyyy, invariant
        /// culture. Null, empty or whitespace input gives false, and a value without zero padding
        /// never matches.
        /// </summary>
        public static bool IsSameDay(string lastSavedDay)
        {
            LoggerUtil.LogEntry("LastSavedDay : " + lastSavedDay);

            bool isSameDay = false;

            if (!string.IsNullOrWhiteSpace(lastSavedDay))
            {
                string todayDate = DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                LoggerUtil.LogEntry("todayDate : " + todayDate);

                if (lastSavedDay == todayDate)
                {
                    isSameDay = true;
                }

            }

            LoggerUtil.LogExit(string.Format("isSameDay : {0}", isSameDay));
            return isSameDay;
        }
        /// <summary>
        /// Returns whole days since Task1 was registered, read through GetTaskProperties. Any
        /// exception, including the one GetTaskProperties rethrows, is logged and 0 is returned.
        /// </summary>
        public static int GetNumberOfDaysElapsed()
        {
            LoggerUtil.LogEntry(' ');

            int NumberofDaysElapsed = 0;

            try
            {
                PsdrGetTaskPropertiesResponse response = new PsdrGetTaskPropertiesResponse();
                TaskSchedulerUtil.GetTaskProperties(response, "Printer Health Monitor");

                DateTime todayDate = DateTime.Now;
                LoggerUtil.LogInfo("Today's Date = " + todayDate.ToString("dd/MM/yy"));

                // Parses the date only, in exact dd/MM/yyyy form; AssumeLocal treats it as local
                // midnight.
                if (!DateTime.TryParseExact(response.TaskProperties.RegisteredDateTime, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out DateTime registeredDateTime))
                {
                    LoggerUtil.LogInfo("The Registered Date and time is not in the input format");
                }
                LoggerUtil.LogInfo("Registered Date = " + registeredDateTime.ToString("dd/MM/yy"));

                // TimeSpan.Days truncates to whole days. Example: 3 days and 5 hours after the
                // parsed midnight gives 3.
                NumberofDaysElapsed = (todayDate - registeredDateTime).Days;
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }

            LoggerUtil.LogExit(string.Format("NumberofDaysElapsed : {0}", NumberofDaysElapsed));
            return NumberofDaysElapsed;
        }

        /// <summary>
        /// Fills response.TaskProperties in place, so the caller must supply a response whose
        /// TaskProperties is already created.
        /// </summary>
        public static void GetTaskProperties(PsdrGetTaskPropertiesResponse response, string taskName)
        {
            LoggerUtil.LogEntry(' ');

            string taskPropertiesJson = GetTaskPropertiesJsonString(taskName);

            try
            {
                Task<JObject> getTaskProperties = Task.Run(async () => { return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.GetTaskProperties(taskPropertiesJson); });
                getTaskProperties.Wait();
                JObject result = getTaskProperties.Result;

                // Reads the bridge result keys LastRunTime and TaskRegisteredTime into the
                // response as strings. Date parsing is left to callers such as
                // GetNumberOfDaysElapsed.
                response.TaskProperties.LastRunTime = result.Value<string>("LastRunTime");
                response.TaskProperties.RegisteredDateTime = result.Value<string>("TaskRegisteredTime");
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
                // Logs and then rethrows, so callers decide how to handle a failed lookup.
                throw e;
            }
            LoggerUtil.LogExit("GetTaskProperties successful. LastRunTime = " + response.TaskProperties.LastRunTime +
                               ", RegisteredDateAndTime = " + response.TaskProperties.RegisteredDateTime + " ");
        }

        /// <summary>
        /// Fills defaults and validates first, so a missing key or a bad flag throws before any
        /// bridge call is made.
        /// </summary>
        public static void CreateOrUpdateTask(string taskInfo = null)
        {
            LoggerUtil.LogEntry("taskInfo = " + taskInfo);

            taskInfo = GetCreateOrUpdateTaskJsonString(taskInfo);
            Task.Run(async () => { return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.CreateOrUpdateTaskAsync(taskInfo); }).Wait();

            LoggerUtil.LogExit("Successfully updated the task.");
        }

        /// <summary>
        /// Blocks until the bridge finishes deleting the folder; any failure propagates from Wait.
        /// </summary>
        private static void DeleteTaskFolder(string taskFolderHierarchy)
        {
            LoggerUtil.LogEntry(' ');
            Task.Run(async () => { return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.DeleteTaskFolderAsync(taskFolderHierarchy); }).Wait();

            LoggerUtil.LogExit("Successfully deleted task folder : " + taskFolderHierarchy);
        }

        static string GetIsAppInstalledJsonString(string appName)
        {
            return new JObject()
            {
                ["appFamilyName"] = appName
            }.ToString();
        }

        /// <summary>
        /// Sends both the raw family name and its JSON wrapper to the bridge, and maps the bridge's
        /// bool to PsdrBoolResult. A bridge failure propagates from Wait instead of returning
        /// False.
        /// </summary>
        public static PsdrBoolResult IsAppInstalled(string appFamilyName)
        {
            PsdrBoolResult isAppInstalled = PsdrBoolResult.False;

            string IsAppInstalledJsonString = GetIsAppInstalledJsonString(appFamilyName);

            Task<bool> isAppInstalledTask = Task.Run(async () => { return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.IsAppInstalled(appFamilyName, IsAppInstalledJsonString); });
            isAppInstalledTask.Wait();

            if (isAppInstalledTask.Result)
            {
                isAppInstalled = PsdrBoolResult.True;
            }

            return isAppInstalled;
        }

        /// <summary>
        /// Blocking wrapper: it returns only after the bridge call completes, and any failure
        /// propagates from Wait.
        /// </summary>
        public static void UnInstallNTServiceAndMonitor()
        {
            Task.Run(async () => { return await Bridge.Client.SDKs.PsdrSDK.PsdrHelper.UnInstallNTServiceAndMonitor(); }).Wait();
        }
    }
}
