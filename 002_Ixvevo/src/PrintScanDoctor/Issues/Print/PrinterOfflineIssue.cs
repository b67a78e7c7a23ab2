/*
 * Diagnoses why a print queue appears offline and tries to bring it back. Diagnose checks, in
 * turn, the queue's port against a matching port, the work-offline attribute bit, the offline
 * status bit, a link-local IPv6 routing case, and whether the printer can be reached. Each finding
 * is reported, kept in a private field, and mirrored as "true"/"false" strings in diagnosticsData.
 * Fix acts only on those fields and on matchingPortName, so it must run after Diagnose on the same
 * instance. Fix repairs in this order: reassign the port, clear the offline attribute, add the
 * IPv6 route and recheck status, fall back to WSD rediscovery, then record the final printer
 * state.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    class PrinterOfflineIssue: Issue
    {
        DiagnosticsData diagnosticsData;
        bool foundPortMismatch;
        bool isPrinterReachable;
        bool isPrinterStatusOffline;
        bool isPrinterAttributeOffline;
        bool isGroupKeyFailure;
        String matchingPortName = string.Empty;
        readonly DeviceDiscoveryUtil discoveryUtil = new DeviceDiscoveryUtil();

        public PrinterOfflineIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.testID = testID;
            this.diagnosticsData = diagnosticsData;
        }

        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry();

            PrintQueue print = diagnosticsData.PrintQueueData;

            SetDiagnoseResult(DiagnoseResult.NoProblemFound);
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            if (diagnosticsData.diagnosticDataException != null)
            {
                return diagnoseInfo;
            }

            try
            {
                string currentPortName = print.PortName;
                // A null result becomes "" so the Equals call below cannot fail and later
                // empty-string checks treat "no match" uniformly.
                matchingPortName = PortUtil.FindMatchingPrinterPort(diagnosticsData) ?? "";

                if (!matchingPortName.Equals(currentPortName, StringComparison.OrdinalIgnoreCase))
                {
                    // An IP port on a link-local fe80:: address with no matching port found is not
                    // reported as a mismatch. foundPortMismatch stays false, but the empty
                    // matchingPortName still sends Fix into its rediscovery branch.
                    if (string.IsNullOrEmpty(matchingPortName) && currentPortName.StartsWith("IP_") && currentPortName.ToLower().Contains("fe80::"))
                    {
                        SetDiagnoseResult(DiagnoseResult.NoProblemFound);
                    }
                    else
                    {
                        string problemMsg = Messages.ProblemMessages[DetectedProblemId.PortMismatchDetected] + " (Result: Current Port [" + currentPortName + "] Matching Port [" + matchingPortName + "])";
                        UpdateDiagnoseResultInfo(DetectedProblemId.PortMismatchDetected, problemMsg);
                        diagnosticsData.PrintSubSystem.foundPortMismatch = "true";
                        foundPortMismatch = true;
                    }
                }

                PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(print.QueueName);
                LoggerUtil.LogInfo($"Get printer attributes {printQueueInfo.attributes}");
                // Masks the attribute value with the work-offline flag, so other attribute bits do
                // not affect the result.
                if ((printQueueInfo.attributes & (long)PrintAttributes.PRINTER_ATTRIBUTE_WORK_OFFLINE) == (long)PrintAttributes.PRINTER_ATTRIBUTE_WORK_OFFLINE)
                {
                    isPrinterAttributeOffline = true;
                    UpdateDiagnoseResultInfo(DetectedProblemId.UsePrinterOfflineChecked, null);
                    diagnosticsData.PrintSubSystem.isPrinterAttributeOffline = "true";
                }
                else
                {
                    // The final value is set here as well, because Fix only updates it when the
                    // attribute was flagged.
                    diagnosticsData.PrintSubSystem.isPrinterAttributeOffline = "false";
                    diagnosticsData.finalPrintSubSystem.isPrinterAttributeOffline = "false";
                }

                LoggerUtil.LogInfo("Get printer status " + printQueueInfo.status.ToString("X"));
                if ((printQueueInfo.status & (int)PrintStatus.PRINTER_OFFLINE) == (int)PrintStatus.PRINTER_OFFLINE)
                {
                    isPrinterStatusOffline = true;
                    LoggerUtil.LogInfo("===========> Printer is in offline state.");
                    UpdateDiagnoseResultInfo(DetectedProblemId.PrinterStateOffline, null);
                    diagnosticsData.PrintSubSystem.printerState = printQueueInfo.status.ToString("X");
                    diagnosticsData.PrintSubSystem.isPrinterStatusOffline = "true";
                }
                else
                {
                    diagnosticsData.PrintSubSystem.isPrinterStatusOffline = "false";
                    diagnosticsData.finalPrintSubSystem.isPrinterStatusOffline = "false";
                }

                // Because && binds tighter than ||, either condition alone qualifies. The first is
                // a port equal to PrinterOfflineFixPortName that contains "IP6_". The second is a
                // WSD port whose IP address is link-local.
                if ((!string.IsNullOrEmpty(print.PortName) && print.PortName == print.PrinterOfflineFixPortName && print.PortName.Contains("IP6_")
                    || print.IpAddress != null && print.PortName.ToLower().StartsWith("wsd-") && print.IpAddress.ToLower().Contains("fe80::")))
                {
                    // A group key failure is flagged only when the address is missing from the
                    // routing table.
                    if (!CommonUtil.IsIpv6ExistingInRoutingTable(print.IpAddress))
                    {
                        isGroupKeyFailure = true;
                        UpdateDiagnoseResultInfo(DetectedProblemId.GroupKeyFailure, null);
                    }
                }

                // The printer is assumed reachable unless the connection check fails.
                isPrinterReachable = true;
                if (!PortUtil.CheckPrinterConnection(diagnosticsData))
                {
                    diagnosticsData.DevOnlyRecord = true;
                    isPrinterReachable = false;
                    // USB ports are reported as a connection problem; every other port is reported
                    // as an unreachable IP address.
                    if ((diagnosticsData.PrintQueueData.PortName).ToLower().StartsWith("usb"))
                        UpdateDiagnoseResultInfo(DetectedProblemId.PrinterConnectionProblem, null);
                    else
                        UpdateDiagnoseResultInfo(DetectedProblemId.PortIPAddressUnreachable, null);
                }
                // bool.ToString stores "True" or "False" here, unlike the lower-case flags written
                // elsewhere.
                diagnosticsData.PrintQueueData.pingStatus = isPrinterReachable.ToString();
                diagnosticsData.finalPrintQueueData.pingStatus = isPrinterReachable.ToString();
                LoggerUtil.LogInfo($"==========> Check printer connection. isPrinterReachable = {isPrinterReachable}");
            }
            catch (Exception ex)
            {
                SetDiagnoseFailed(ex);
            }

            LoggerUtil.LogExit();
            return diagnoseInfo;
        }

        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry();

            PrintQueue print = diagnosticsData.PrintQueueData;
            // USB detection uses the port name from when the queue was created, not the current
            // port.
            bool isUsbQueue = print.QueueCreationTimePortName.ToUpper().StartsWith("USB");
            bool updateSuccess = false;

            SetFixResult(FixResult.Success);
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);
            EnsureDeviceNodeisEnabled(diagnosticsData);
            UpdateDeviceNodeEnabledResult(diagnosticsData);
            try
            {
                // A matching port that no longer exists is cleared. This skips reassignment and
                // makes the rediscovery branch below run.
                if(!PrintUtil.CheckPortExists(matchingPortName))
                {
                    matchingPortName = "";
                }
                if (foundPortMismatch && !string.IsNullOrEmpty(matchingPortName))
                {
                        bool isSuccess = PortUtil.SetPrinterPort(print, matchingPortName);
                        string tempstring = ">>" + print.PortName + ">>" + matchingPortName;
                        tempstring = tempstring.Replace('.', '-');    
                        diagnosticsData.UpdatePortData(matchingPortName);
                        UpdateFixResultInfo(isSuccess, DetectedProblemId.PortMismatchDetected, FixActionId.AssignMatchingPrinterPort, tempstring);
                        // The final mismatch flag is the inverse of assignment success, so "false"
                        // means the mismatch was resolved.
                        diagnosticsData.finalPrintSubSystem.foundPortMismatch = (!isSuccess).ToString().ToLower();
                }

                if (isPrinterAttributeOffline)
                {
                    // An unreachable USB queue keeps the offline attribute and records no fix
                    // action for it.
                    if (!isUsbQueue || isPrinterReachable)
                    {
                        updateSuccess = PrintUtil.SetPrinterStateOnline(print.QueueName);
                        UpdateFixResultInfo(updateSuccess, DetectedProblemId.UsePrinterOfflineChecked, FixActionId.UncheckUsePrinterOffline, null);
                        diagnosticsData.finalPrintSubSystem.isPrinterAttributeOffline = (!updateSuccess).ToString().ToLower();
                    }
                }

                // The route is only added when Diagnose flagged a group key failure, because &&
                // short-circuits.
                if (isGroupKeyFailure && CommonUtil.CheckAndAddIpv6DetailsToRoutingTable(this, print.IpAddress, diagnosticsData))
                {
                    // printer is offline due to group key failure
                    // adding IPV6 to routing table will fix group key failure
                    // need to check printer status to make sure that the group key failure is fixed
                    if (isPrinterStatusOffline) {
                        // Status is read again after the route change, and the out value replaces
                        // the offline flag that decides the branch below.
                        PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueStatusWithWaitTimeForPrinterStateOffline(print.QueueName, out bool printerStateIsOffline);
                        isPrinterStatusOffline = printerStateIsOffline;
                        diagnosticsData.finalPrintQueueData.printQueueStatus = printQueueInfo.status.ToString("X");
                        // if printer status is online, then group key failure is fixed
                        if (!isPrinterStatusOffline) {
                            UpdateFixResultInfo(true, DetectedProblemId.PrinterStateOffline, FixActionId.AddIPV6ToRoutingTablePermanently, null);
                            // Reachability is rechecked, which changes whether the unreachable
                            // branch below runs.
                            isPrinterReachable = PortUtil.CheckPrinterConnection(diagnosticsData);
                        }
                    }
                }

                // This branch runs while the printer is still offline, or when there is no usable
                // matching port even though the printer is online.
                if (isPrinterStatusOffline || string.IsNullOrWhiteSpace(matchingPortName))
                {
                    Device matchingWsdDevice = null;
                    // Usb not handled because usb queue are not offline they stay in ready state
                    if (!isUsbQueue && (matchingWsdDevice = discoveryUtil.DiscoverMatchingWsdDevice(diagnosticsData)) != null)
                    {
                        diagnosticsData.finalPrintQueueData.pingStatus = "True";
                        bool assignmentSuccess = PortUtil.CreateAndAssignPort(this, matchingWsdDevice, diagnosticsData);
                        if (!assignmentSuccess)
                            diagnosticsData.DevOnlyRecord = true;
                        // The final offline flag is only overwritten when Diagnose had reported
                        // the status as offline.
                        if (diagnosticsData.PrintSubSystem.isPrinterStatusOffline.ToLower().Equals("true"))
                            diagnosticsData.finalPrintSubSystem.isPrinterStatusOffline = (!assignmentSuccess).ToString().ToLower();
                    }
                    else
                    {
                        // A mismatch with no usable port is recorded as NoAction; otherwise a
                        // failed ping is recorded.
                        if (foundPortMismatch && string.IsNullOrWhiteSpace(matchingPortName))
                        {
                            UpdateFixResultInfo(false, DetectedProblemId.PortMismatchDetected, FixActionId.NoAction, null);
                        }
                        else
                        {
                            UpdateFixResultInfo(false, DetectedProblemId.PortIPAddressUnreachable, FixActionId.PingDevice, null);
                            diagnosticsData.finalPrintQueueData.pingStatus = "False";
                        }
                        diagnosticsData.DevOnlyRecord = true;
                    }
                }
                else if (!isPrinterReachable)
                {
                    UpdateFixResultInfo(false, DetectedProblemId.PortIPAddressUnreachable, FixActionId.PingDevice, null);
                    diagnosticsData.finalPrintQueueData.pingStatus = "False";
                    diagnosticsData.DevOnlyRecord = true;
                }

                // A fresh queue read supplies the final printer state, after all repair steps.
                PrintQueueInfo printQueue = PrintUtil.GetPrintQueueInfo(print.QueueName);
                diagnosticsData.finalPrintSubSystem.printerState = printQueue.status.ToString("X");

                // If the attempted action list is still null, the diagnosis is reset to
                // NoProblemFound and the fix is marked as not started.
                if (fixInfo.AttemptedFixActionList == null)
                {
                    SetDiagnoseResult(DiagnoseResult.NoProblemFound);
                    fixInfo.Result = FixResult.NotStarted;
                }
            }
            catch (Exception ex)
            {
                SetFixFailed(ex);
            }

            LoggerUtil.LogExit();
            return fixInfo;
        }
    }
}
