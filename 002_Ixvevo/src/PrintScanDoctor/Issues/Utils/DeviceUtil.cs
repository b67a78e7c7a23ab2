/*
 * Finds and re-enables disabled printer or USB device nodes by calling the asynchronous
 * DeviceHelper status and enable operations synchronously and parsing their JSON text replies. The
 * Ensure methods are the entry points: each builds a device id, gets a per-subsection status list
 * through GetDeviceStatusList, and calls EnableDeviceNode when IsDeviceDisabled finds a Disabled
 * entry. GetDeviceStatusList turns each status string into a DeviceStatus through GetStatusEnum. A
 * resultStatus of 2 means no usable answer in every parser. The static IsDevNodeRetryDone flag is
 * shared by all callers and limits the printer retry wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.DeviceSDK;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    internal static class DeviceUtil
    {
        /// <summary>
        /// RetryAndGetDeviceStatus sets this to true only when its wait times out. While it is
        /// true, later calls skip the polling loop and return 2 at once, so the long wait happens
        /// once unless something resets the flag.
        /// </summary>
        internal static bool IsDevNodeRetryDone { get; set; }

        public static JObject GetDeviceStatus(string deviceId, string deviceClass)
        {
            LoggerUtil.LogEntry($"deviceId={deviceId}, deviceClass={deviceClass}");

            JObject DeviceInfo = null;

            // Runs the async call on the thread pool and blocks until it ends. If the call faults,
            // Wait throws an AggregateException instead of returning null.
            var task = Task.Run(async () => await DeviceHelper.GetStatusAsync(deviceId, deviceClass));
            task.Wait();
            DeviceInfo = task.Result;

            LoggerUtil.LogExit($"DeviceInfo={DeviceInfo}");
            return DeviceInfo;
        }

        /// <summary>
        /// Returns the reply's resultStatus, or 2 when there is no reply. The list is created only
        /// when the status is not 2; otherwise it stays null.
        /// </summary>
        public static int GetDeviceStatusList(string deviceId, string deviceClass, out List<DeviceStatusInfo> deviceStatusList)
        {
            LoggerUtil.LogEntry($"deviceId={deviceId}, deviceClass={deviceClass}");

            // status and problem1 are indexes into the comma-split parts of a status string, not
            // status values.
            const int errorCode = 2; // default returns invalid id
            const int status = 0;
            const int problem1 = 1;
            // These are declared outside the loop, so their values carry over between entries. A
            // status string whose part has no colon reuses the previous entry's code, and a status
            // entry seen before any header line gets a null subsection.
            string problemCode = null;
            string statusCode = null;
            string subSection = null;
            deviceStatusList = null;

            var retJObject = GetDeviceStatus(deviceId, deviceClass);

            if (retJObject == null)
            {
                return errorCode;
            }

            int resultStatus = retJObject["resultStatus"].ToObject<int>();
            if (resultStatus != errorCode)
            {
                deviceStatusList = new List<DeviceStatusInfo>();

                var resultStringElements = retJObject["resultStrings"].ToObject<JArray>();
                foreach (JToken tempJson in resultStringElements.Children())
                {
                    string info = tempJson.ToObject<string>();
                    // A string such as "Status: 1024, Problem: 22" splits at the comma into two
                    // parts. Each part splits at its colon, giving statusCode "1024" and
                    // problemCode "22", which GetStatusEnum maps to Disabled.
                    if (info.Contains("Status"))
                    {
                        string[] statusResult = info.Split(new char[] { ',' });

                        if (statusResult[status] != null)
                        {
                            string[] statusCodeInfo = statusResult[status].Split(new char[] { ':' });
                            if (statusCodeInfo.Length > 1)
                            {
                                statusCode = statusCodeInfo[1].Trim();
                            }
                        }
                        if (statusResult[problem1] != null)
                        {
                            string[] problemCodeInfo = statusResult[problem1].Split(new char[] { ':' });
                            if (problemCodeInfo.Length > 1)
                            {
                                problemCode = problemCodeInfo[1].Trim();
                            }
                        }

                        DeviceStatus statusEnum = GetStatusEnum(statusCode, problemCode);
                        var deviceStat = new DeviceStatusInfo(subSection, statusEnum);
                        deviceStatusList.Add(deviceStat);
                        // Resetting to an empty string means a second status entry with no header
                        // line of its own gets "" rather than the previous subsection's name.
                        subSection = "";
                    }
                    else
                    {
                        // Any string without "Status" counts as a subsection header. Its name is
                        // the trimmed text before the first colon.
                        string[] subSect = info.Split(new char[] { ':' });
                        if (subSect[0] != null)
                        {
                            subSection = subSect[0].Trim();
                        }
                    }
                }
            }

            LoggerUtil.LogExit($"resultStatus={resultStatus}");
            return resultStatus;
        }

        public static JObject EnableDevice(string deviceId, string deviceClass)
        {
            LoggerUtil.LogEntry($"deviceId={deviceId}, deviceClass={deviceClass}");

            JObject DeviceInfo = null;
            var task = Task.Run(async () => await DeviceHelper.EnableAsync(deviceId, deviceClass));
            task.Wait();
            DeviceInfo = task.Result;

            LoggerUtil.LogExit($"DeviceInfo={DeviceInfo}");
            return DeviceInfo;
        }

        /// <summary>
        /// Parses the enable reply only when resultStatus is 0 or 1; for any other status the
        /// dictionary stays null. Each "name: text" entry maps to false if the text contains "fail"
        /// and to true if it contains "Enabled". The check is case-sensitive, "fail" wins when both
        /// appear, and other text is skipped. A repeated subsection name makes Dictionary.Add
        /// throw.
        /// </summary>
        public static int EnableDeviceResponseList(string deviceId, string deviceClass, out Dictionary<string, bool> deviceEnableInfo)
        {
            LoggerUtil.LogEntry($"deviceId={deviceId}, deviceClass={ deviceClass}");

            const int errorCode = 2; // default invalid id returned
            deviceEnableInfo = null;
            JArray resultArray;

            var retJObject = EnableDevice(deviceId, deviceClass);
            // A null response or an empty object returns 2, as the status path does.
            if (retJObject == null || !retJObject.HasValues)
            {
                return errorCode;
            }

            int resultStatus = retJObject["resultStatus"].ToObject<int>();
            if (resultStatus == 0 || resultStatus == 1)
            {
                resultArray = retJObject["resultStrings"].ToObject<JArray>();

                deviceEnableInfo = new Dictionary<string, bool>();
                foreach (JToken jObject in resultArray.Children())
                {
                    // The split is at every colon, so only the text between the first and second
                    // colon is read as the enable result.
                    string[] status = jObject.ToObject<string>().Split(new char[] { ':' });

                    if (status.Length > 1 && !string.IsNullOrEmpty(status[1]))
                    {
                        string subsection = status[0].Trim();
                        string enableAttempt = status[1].Trim();

                        if (enableAttempt.Contains("fail"))
                        {
                            deviceEnableInfo.Add(subsection, false);
                        }
                        else if (enableAttempt.Contains("Enabled"))
                        {
                            deviceEnableInfo.Add(subsection, true);
                        }
                    }
                }
            }

            LoggerUtil.LogExit($"resultStatus={resultStatus}");
            return resultStatus;
        }

        /// <summary>
        /// Returns true only when the printer node was found disabled and enabling it succeeded.
        /// The out status becomes Disabled whenever a disabled node is found, even if enabling
        /// fails. Hardware ids that are empty or contain "lptenum" in any case are skipped.
        /// </summary>
        public static bool EnsurePrinterDeviceNodeisEnabled(DiagnosticsData diagnosticsData, out DeviceStatus devNodeCurrentStatus)
        {
            devNodeCurrentStatus = DeviceStatus.DeviceInstanceNotDisabled;
            PrintQueue printQueue = diagnosticsData.PrintQueueData;
            bool deviceNodeEnabled = false;

            LoggerUtil.LogEntry($"QueueName={printQueue.QueueName}");

            if (!string.IsNullOrEmpty(printQueue.HardwareId) && !printQueue.HardwareId.ToLower().Contains("lptenum"))
            {
                LoggerUtil.LogInfo($"Get Hardware Id {printQueue.HardwareId}");

                List<DeviceStatusInfo> printerClassDeviceStatus = null;

                int resultStatus = DeviceUtil.GetDeviceStatusList(printQueue.HardwareId, "printer", out printerClassDeviceStatus);

                // A status of 2 from the first query starts the polling retry, unless an earlier
                // timeout has already set IsDevNodeRetryDone.
                if (resultStatus == 2)
                {
                    resultStatus = RetryAndGetDeviceStatus(out printerClassDeviceStatus, printQueue.HardwareId);
                }

                // If the retry still ends with 2, no status list is trusted and the node is left
                // alone.
                if (resultStatus != 2 && IsDeviceDisabled(printerClassDeviceStatus))
                {
                    devNodeCurrentStatus = DeviceStatus.Disabled;
                    deviceNodeEnabled = EnableDeviceNode(printQueue.HardwareId, "printer");
                }
            }
            LoggerUtil.LogExit(' ');
            return deviceNodeEnabled;
        }

        /// <summary>
        /// Runs only for queues whose creation-time port name starts with "usb" in any case. It
        /// needs a matching USB device from discovery, and unlike the printer path it does not
        /// retry when the status query returns 2.
        /// </summary>
        public static bool EnsureUSBDeviceNodeisEnabled(DiagnosticsData diagnosticsData, out DeviceStatus devNodeCurrentStatus)
        {
            devNodeCurrentStatus = DeviceStatus.DeviceInstanceNotDisabled;
            PrintQueue printQueue = diagnosticsData.PrintQueueData;
            bool deviceNodeEnabled = false;

            LoggerUtil.LogEntry($"QueueName={printQueue.QueueName}");

            if (printQueue.QueueCreationTimePortName.ToLower().StartsWith("usb"))
            {
                DeviceDiscoveryUtil deviceDiscoObj = new DeviceDiscoveryUtil();
                var matchingUsbDevice = deviceDiscoObj.DiscoverMatchingUsbDevice(diagnosticsData);
                if (matchingUsbDevice != null)
                {
                    // The VID/PID string gets an asterisk on each side, and the same id is used
                    // for both the status query and the enable call.
                    var vidPidString = String.Concat("*", matchingUsbDevice.VidPidString, "*");

                    List<DeviceStatusInfo> usbDeviceStatus = null;

                    var resultUsbDevStatus = GetDeviceStatusList(vidPidString, "usb", out usbDeviceStatus);
                    if (resultUsbDevStatus != 2 && IsDeviceDisabled(usbDeviceStatus))
                    {
                        devNodeCurrentStatus = DeviceStatus.Disabled;
                        deviceNodeEnabled = EnableDeviceNode(vidPidString, "usb");
                    }
                }
            }

            LoggerUtil.LogExit($"status={deviceNodeEnabled}");
            return deviceNodeEnabled;
        }

        /// <summary>
        /// Polls the printer status every 5 seconds for up to 45 seconds in total. If every query
        /// returns 2, query k is followed by a wait that brings the total to 5000·k ms. After the
        /// 9th query and its wait the total reaches 45000, so the loop sets the flag and stops
        /// without another query, returning 2. On success the flag is left unchanged.
        /// </summary>
        public static int RetryAndGetDeviceStatus(out List<DeviceStatusInfo> printerClassDeviceStatus, string deviceHWId)
        {
            const int errorCode = 2;
            const int maxWaitTime = 45000;
            int totalElapsedTime = 0;
            int resultStatus = errorCode;
            printerClassDeviceStatus = null;

            LoggerUtil.LogEntry($"Get device status list. Init wait time. elapsedTime={totalElapsedTime}, IsDevNodeRetryDone={IsDevNodeRetryDone}");

            if (!IsDevNodeRetryDone)
            {
                while ((resultStatus = DeviceUtil.GetDeviceStatusList(deviceHWId, "printer", out printerClassDeviceStatus)) == errorCode)
                {
                    Task.Delay(5000).Wait();
                    totalElapsedTime += 5000;

                    if (totalElapsedTime >= maxWaitTime)
                    {
                        IsDevNodeRetryDone = true;
                        break;
                    }
                }
            }

            LoggerUtil.LogExit($"Get device status list. Time Waited. elapsedTime={totalElapsedTime}, IsDevNodeRetryDone={IsDevNodeRetryDone}, result={resultStatus}");
            return resultStatus;
        }

        /// <summary>
        /// A null list counts as not disabled. Otherwise a single Disabled entry among any number
        /// of other entries is enough to return true.
        /// </summary>
        public static bool IsDeviceDisabled(List<DeviceStatusInfo> deviceList)
        {
            LoggerUtil.LogEntry(' ');
            bool isDeviceDisabled = false;

            if (deviceList == null)
            {
                return isDeviceDisabled;
            }

            if (deviceList.Any(x => x.status == DeviceStatus.Disabled))
            {
                isDeviceDisabled = true;
            }

            LoggerUtil.LogExit($"isDeviceDisabled={isDeviceDisabled}");
            return isDeviceDisabled;
        }

        /// <summary>
        /// Text containing "Phantom" yields UninstallNeeded without reading the problem code.
        /// Otherwise both codes are parsed as unsigned decimals, and Convert.ToUInt64 throws on
        /// non-numeric text. The 32768 bit is tested first and yields DriverProblem whatever the
        /// problem code. If neither bit is set, the result stays NoProblem.
        /// </summary>
        private static DeviceStatus GetStatusEnum(string statusCode, string problemCode)
        {
            LoggerUtil.LogEntry($"statusCode={statusCode}, problemCode={problemCode}");

            const ulong Success = 0;
            const ulong InBoxDriver = 32768;
            const ulong Phantom = 1024;

            var status = DeviceStatus.NoProblem;

            if (statusCode.Contains("Phantom"))
            {
                status = DeviceStatus.UninstallNeeded;
            }
            else
            {
                ulong statuscodeulongVal = Convert.ToUInt64(statusCode.Trim());
                ulong problemCodeulongVal = Convert.ToUInt64(problemCode.Trim());

                // For example, a status of 33792 has both the 32768 and 1024 bits set, so it
                // yields DriverProblem and the problem code is never examined.
                if ((statuscodeulongVal & InBoxDriver) == InBoxDriver)
                {
                    status = DeviceStatus.DriverProblem;
                }
                else if ((statuscodeulongVal & Phantom) != Success)
                {
                    // Only problem code 22 yields Disabled, the one value IsDeviceDisabled acts
                    // on. Codes not listed, including 0, yield Unknownfailure.
                    switch (problemCodeulongVal)
                    {
                        case 1:
                        case 3:
                        case 10:
                        case 18:
                        case 19:
                        case 24:
                        case 28:
                        case 31:
                        case 39:
                        case 40:
                            status = DeviceStatus.UninstallNeeded;
                            break;
                        case 14:
                        case 21:
                        case 38:
                        case 42:
                        case 44:
                        case 47:
                            status = DeviceStatus.RestartNeeded;
                            break;
                        case 22:
                            status = DeviceStatus.Disabled;
                            break;
                        case 32:
                            status = DeviceStatus.ServiceDisabled;
                            break;
                        default:
                            status = DeviceStatus.Unknownfailure;
                            break;
                    }
                }
            }

            LoggerUtil.LogExit($"status={status}");
            return status;
        }

        // Enable the device if possible
        private static bool EnableDeviceNode(string deviceId, string deviceClass)
        {
            LoggerUtil.LogEntry(' ');
            Dictionary<string, bool> listDeviceEnableStatus = null;
            bool deviceEnabled = false;

            var enableDeviceStatus = DeviceUtil.EnableDeviceResponseList(deviceId, deviceClass, out listDeviceEnableStatus);

            // Success needs an overall status of exactly 0; a status of 1 is parsed but counts as
            // failure. At least one subsection must also report Enabled, so a single success among
            // failed entries still returns true.
            if (enableDeviceStatus == 0 && listDeviceEnableStatus != null)
            {
                if (listDeviceEnableStatus.Values.Count(x => (x)) > 0)
                {
                    deviceEnabled = true;
                }
            }

            LoggerUtil.LogExit($"Device node enable status={deviceEnabled}");
            return deviceEnabled;
        }
    }
}
