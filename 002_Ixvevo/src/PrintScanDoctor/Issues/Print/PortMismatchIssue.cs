/*
 * Detects when a print queue uses a different port from the printer port that matches its device,
 * and on Fix moves the queue to that port. Diagnose stores the match in matchingPortName, which
 * Fix reads, so Diagnose must run first on the same instance. Fix first ensures the device node is
 * enabled. It then checks again that the port exists and differs from the current one before
 * calling PortUtil.SetPrinterPort. On success it records the new port and its IP address in
 * finalPrintQueueData.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    class PortMismatchIssue : Issue
    {
        private readonly DiagnosticsData diagnosticsData;
        /// <summary>
        /// An empty value means there is no usable match; Fix treats empty the same as a port that
        /// no longer exists.
        /// </summary>
        private string matchingPortName = string.Empty;
        private readonly DeviceDiscoveryUtil discoveryUtil = new DeviceDiscoveryUtil();

        public PortMismatchIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.testID = testID;
            this.diagnosticsData = diagnosticsData;
        }

        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry(LoggerUtil.EntryExitDebugLevel);

            SetDiagnoseResult(DiagnoseResult.NoProblemFound);
            PrintQueue pq = diagnosticsData.PrintQueueData;
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            if (diagnosticsData.diagnosticDataException != null)
            {
                return diagnoseInfo;
            }
            
            try
            {
                String portName = pq.PortName;
                diagnosticsData.PrintQueueData.PortName = portName;
                diagnosticsData.PrintQueueData.IpAddress = pq.IpAddress;

                // find matching port if it exists 
                matchingPortName = PortUtil.FindMatchingPrinterPort(diagnosticsData) ?? "";

                // A mismatch needs a non-empty match that differs ignoring case. For example,
                // current "USB001" with match "usb001" is no mismatch, while match "USB002" is
                // one.
                if (!(matchingPortName.Equals(portName, StringComparison.OrdinalIgnoreCase)) && !(string.IsNullOrEmpty(matchingPortName)))
                {
                    string message = Messages.ProblemMessages[DetectedProblemId.PortMismatchDetected] +
                    " (Result: Current Port [" + portName + "] Matching Port [" + matchingPortName + "])";
                    UpdateDiagnoseResultInfo(DetectedProblemId.PortMismatchDetected, message);
                    diagnosticsData.PrintSubSystem.foundPortMismatch = "true";
                }
                else
                {
                    // The final snapshot is set here only when there is no mismatch; with a
                    // mismatch, Fix sets it.
                    diagnosticsData.PrintSubSystem.foundPortMismatch = "false";
                    diagnosticsData.finalPrintSubSystem.foundPortMismatch = "false";
                }                        
            }
            catch (AggregateException ex)
            {
                SetDiagnoseFailed(ex);
            }

            LoggerUtil.LogExit(LoggerUtil.EntryExitDebugLevel);
            return diagnoseInfo;
        }

        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry(LoggerUtil.EntryExitDebugLevel);
            
            PrintQueue pq = diagnosticsData.PrintQueueData;

            SetFixResult(FixResult.Success);
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);
            // Runs before the port check, whether or not a mismatch was found.
            EnsureDeviceNodeisEnabled(diagnosticsData);
            UpdateDeviceNodeEnabledResult(diagnosticsData);

            try
            {
                // The port found in Diagnose may no longer exist by the time Fix runs, or may be
                // the current port, which Diagnose did not report as a mismatch. In either case
                // the move is skipped and reported as PortDoesNotExist with no action.
                if (!PrintUtil.CheckPortExists(matchingPortName) || matchingPortName.Equals(pq.PortName, StringComparison.OrdinalIgnoreCase))
                {
                    matchingPortName = "";
                }

                if (!string.IsNullOrEmpty(matchingPortName))
                {
                    bool result = PortUtil.SetPrinterPort(pq, matchingPortName);
                    // Stores "true" when the move failed and the mismatch remains, and "false"
                    // when it succeeded.
                    diagnosticsData.finalPrintSubSystem.foundPortMismatch = (!result).ToString().ToLower();
                    if (result)
                    {
                        diagnosticsData.finalPrintQueueData.PortName = matchingPortName;
                        diagnosticsData.finalPrintQueueData.IpAddress = PortUtil.ReadPrinterPortIpAddress(matchingPortName);
                    }

                    // Builds ">>old>>new" with dots replaced by dashes, e.g. ports "P1.2" and
                    // "P3.4" give ">>P1-2>>P3-4".
                    string ipinfo = ">>" + pq.PortName + ">>" + matchingPortName;
                    ipinfo = ipinfo.Replace('.', '-');

                    UpdateFixResultInfo(result, DetectedProblemId.PortMismatchDetected, FixActionId.AssignMatchingPrinterPort, ipinfo);
                }
                else
                {
                    // Reported as a successful no-action fix under PortDoesNotExist. This also
                    // covers the case where Diagnose found no mismatch.
                    UpdateFixResultInfo(true, DetectedProblemId.PortDoesNotExist, FixActionId.NoAction);
                    diagnosticsData.finalPrintSubSystem.foundPortMismatch = "false";
                }
            }
            catch (Exception ex)
            {
                SetFixFailed(ex);
            }
  
            LoggerUtil.LogExit(LoggerUtil.EntryExitDebugLevel);
            return fixInfo;
        }
    }
}
