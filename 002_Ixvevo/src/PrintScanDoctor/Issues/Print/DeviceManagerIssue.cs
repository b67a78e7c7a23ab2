/*
 * Checks Device Manager status for the device behind a print queue, and on Fix re-enables
 * instances found disabled. Diagnose looks up the queue's hardware ID and reads its printer-class
 * status list. For queues whose creation-time port starts with "USB", it also finds the matching
 * USB device and reads its usb-class list. Each list is scanned and adds problems to the result.
 * The lists and IDs are kept in fields, so Fix acts only on what Diagnose stored on the same
 * instance, and Diagnose must run first. After enabling, Fix re-reads the printer status to record
 * the final node status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    class DeviceManagerIssue : Issue
    {
        private DiagnosticsData diagnosticsData;
        /// <summary>
        /// Filled by Diagnose and read by Fix. UpdateDeviceManagerDiagnoseInformation also compares
        /// against it by reference to tell the printer list from the USB list.
        /// </summary>
        private List<DeviceStatusInfo> printerClassDeviceStatus;
        private List<DeviceStatusInfo> usbClassDeviceStatus;
        private string deviceHWId;
        /// <summary>
        /// Built from the discovered device's VidPidString wrapped in asterisks. It stays null when
        /// the port is not USB or no device matched.
        /// </summary>
        private string usbInstanceId;

        public DeviceManagerIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.testID = testID;
            this.diagnosticsData = diagnosticsData;
        }

        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry(LoggerUtil.EntryExitDebugLevel);
            PrintQueue pq = diagnosticsData.PrintQueueData;
            // Starts as NoProblemFound; only the checks below add problems to it.
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            // A data-gathering exception or a queue flagged IsRoamQueue ends the check here, with
            // only the default and spooler results set.
            if (diagnosticsData.diagnosticDataException != null || diagnosticsData.PrintQueueData.IsRoamQueue)
            {
                return diagnoseInfo;
            }

            try
            {
                // First, check printer device instance ID, if disabled or other issues occur, add to the issue list.
                deviceHWId = CommonUtil.GetHardwareId(pq.QueueName);
                LoggerUtil.LogInfo("Get Hardware Id [" + deviceHWId + "]");
                // A null or empty hardware ID skips the printer check below and goes on to the USB
                // check.
                if (!string.IsNullOrEmpty(deviceHWId) && deviceHWId.ToLower().Contains("lptenum"))
                {
                    // No need to check device manager status for non-existing ports.
                    SetDiagnoseResult(DiagnoseResult.NoProblemFound);
                    return diagnoseInfo;
                }

                if (!string.IsNullOrEmpty(deviceHWId))
                {
                    // The returned code decides what happens next: 2 triggers one retry, and a
                    // second 2 means the list is never scanned for problems.
                    int result = DeviceUtil.GetDeviceStatusList(deviceHWId, "printer", out printerClassDeviceStatus);
                
                    LoggerUtil.LogInfo(String.Format("Get device status list {0}, result{1}", printerClassDeviceStatus, result));
                    if (printerClassDeviceStatus != null)
                    {
                        // Only the first entry's status is taken here; an empty list leaves the
                        // status empty.
                        diagnosticsData.PrintSubSystem.devMgrPrinterNodeStatus = printerClassDeviceStatus.FirstOrDefault()?.status.ToString() ?? "";
                    }

                    if (result == 2)
                    {
                        result = DeviceUtil.RetryAndGetDeviceStatus(out printerClassDeviceStatus, deviceHWId); // make another call to retry if the result is thread fail.
                    }

                    // When the retry also returns 2, the printer list adds no problems, so the
                    // result keeps whatever was set before.
                    if (result != 2)
                    {
                        UpdateDeviceManagerDiagnoseInformation(printerClassDeviceStatus);
                    }
                    // Copied after the scan, so the final value includes any non-healthy status
                    // the scan wrote over the first entry's status.
                    diagnosticsData.finalPrintSubSystem.devMgrPrinterNodeStatus = diagnosticsData.PrintSubSystem.devMgrPrinterNodeStatus;
                }

                // Second, check usb device instance id, if disabled or other issues occur, add to issue list.
                string portName = pq.QueueCreationTimePortName;
                // A port such as "USB001" takes this branch. A null port name would throw here and
                // end in SetDiagnoseFailed through the catch below.
                if (portName.ToUpper().StartsWith("USB"))
                {
                    var deviceUtil = new DeviceDiscoveryUtil();
                    Device device = deviceUtil.DiscoverMatchingUsbDevice(diagnosticsData);
                    if (device != null)
                    {
                        // For example, a VidPidString of "ABC" gives "*ABC*".
                        usbInstanceId = "*" + device.VidPidString + "*";
                        int result = DeviceUtil.GetDeviceStatusList(usbInstanceId, "usb", out usbClassDeviceStatus);
                        // Unlike the printer list, the USB list is not retried when the code is 2.
                        if (result != 2)
                        {
                            UpdateDeviceManagerDiagnoseInformation(usbClassDeviceStatus);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Problems already added stay in diagnoseInfo, which is still returned after the
                // exit log.
                SetDiagnoseFailed(ex);
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit(LoggerUtil.EntryExitDebugLevel);
            return diagnoseInfo;
        }

        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry(LoggerUtil.EntryExitDebugLevel);

            // Starts as Success; each enable attempt then reports its own outcome through
            // UpdateFixResultInfo.
            SetFixResult(FixResult.Success);
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);

            try
            {
                if (DeviceUtil.IsDeviceDisabled(printerClassDeviceStatus))
                {
                    DeviceManagerEnableDevice(deviceHWId, "printer");
                }

                if (DeviceUtil.IsDeviceDisabled(usbClassDeviceStatus))
                {
                    DeviceManagerEnableDevice(usbInstanceId, "usb");
                }
                
                // The returned code is ignored here. A null list, or an empty one, leaves the
                // final node status as an empty string.
                DeviceUtil.GetDeviceStatusList(deviceHWId, "printer", out printerClassDeviceStatus);
                diagnosticsData.finalPrintSubSystem.devMgrPrinterNodeStatus = printerClassDeviceStatus?.FirstOrDefault()?.status.ToString() ?? "";
            }
            catch (Exception ex)
            {
                SetFixFailed(ex);
            }

            LoggerUtil.LogExit(LoggerUtil.EntryExitDebugLevel);
            return fixInfo;
        }

        private void DeviceManagerEnableDevice(string devId, string devClass)
        {
            LoggerUtil.LogEntry("devId=" + devId + ", devClass=" + devClass);

            Dictionary<string, bool> resultInfo = null;

            // A code of 2, or no response map, counts as failure. Otherwise any false entry fails.
            // Success needs code 0 or 1 and at least one response, so code 0 with an empty map
            // reports nothing at all.
            int result = DeviceUtil.EnableDeviceResponseList(devId, devClass, out resultInfo);

            if ((result != 2) && (resultInfo != null))
            {
                int responseCount = resultInfo.Count;

                if (resultInfo.Values.Count(x => x == false) > 0)
                {
                    UpdateFixResultInfo(false, DetectedProblemId.DeviceInstanceIsDisabled, FixActionId.DeviceEnable);
                }
                else if (((result == 0) || (result == 1)) && (responseCount > 0))
                {
                    UpdateFixResultInfo(true, DetectedProblemId.DeviceInstanceIsDisabled, FixActionId.DeviceEnable);
                }
            }
            else
            {
                UpdateFixResultInfo(false, DetectedProblemId.DeviceInstanceIsDisabled, FixActionId.DeviceEnable);
            }

            LoggerUtil.LogExit(LoggerUtil.EntryExitDebugLevel);
        }

        /// <summary>
        /// Every listed instance is checked, so several problems can be added. The printer node
        /// status keeps the last non-healthy status of the printer list; healthy entries and the
        /// USB list leave it as it was.
        /// </summary>
        private void UpdateDeviceManagerDiagnoseInformation(List<DeviceStatusInfo> deviceList)
        {
            LoggerUtil.LogEntry(LoggerUtil.EntryExitDebugLevel);
            // This is a reference comparison, so a USB list with equal contents is never treated
            // as the printer list.
            bool isPrinterList = deviceList == printerClassDeviceStatus;
            if (deviceList != null)
            {
                foreach (DeviceStatusInfo devStatus in deviceList)
                {
                    if (devStatus.status == DeviceStatus.Disabled)
                    {
                        // we need to enable device
                        if (isPrinterList) diagnosticsData.PrintSubSystem.devMgrPrinterNodeStatus = devStatus.status.ToString();
                        UpdateDiagnoseResultInfo(DetectedProblemId.DeviceInstanceIsDisabled);
                    }
                    else if (devStatus.status == DeviceStatus.UninstallNeeded)
                    {
                        if (isPrinterList) diagnosticsData.PrintSubSystem.devMgrPrinterNodeStatus = devStatus.status.ToString();
                        UpdateDiagnoseResultInfo(DetectedProblemId.DeviceSWUninstallNeeded);
                    }
                    else if (devStatus.status == DeviceStatus.RestartNeeded)
                    {
                        if (isPrinterList) diagnosticsData.PrintSubSystem.devMgrPrinterNodeStatus = devStatus.status.ToString();
                        UpdateDiagnoseResultInfo(DetectedProblemId.DeviceRestartNeeded);
                    }
                }
            }
            LoggerUtil.LogExit(LoggerUtil.EntryExitDebugLevel);
        }
    }
}
