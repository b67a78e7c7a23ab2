/*
 * Checks a print queue's status word for a paused state and for other error bits, and in Fix
 * resumes a paused queue. Diagnose reads the status once, stores it as hex in the diagnostics
 * data, sets isPrinterPaused and adds a detected problem for each recognized error bit. Fix
 * depends on that flag, so Diagnose must run first on the same instance. Errors that cannot be
 * fixed are recorded as NoAction fix entries, which UpdateFixResultCode later turns into a
 * not-supported result. Both methods report through diagnoseInfo and fixInfo from the base Issue
 * and turn exceptions into failed results.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    internal class PrintQueueIssue : Issue
    {
        private DiagnosticsData diagnosticsData;
        bool isPrinterPaused; //For Fix purpose only, when UpdatePrinterStatus called
        bool foundProblemButUnableToFix; //If the found printer error cannot be fixed automatically

        public PrintQueueIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.diagnosticsData = diagnosticsData;
            this.testID = testID;
        }

        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry();
            // The result starts as no problem, and any detected problems are added on top of it.
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);
            // When gathering the diagnostics data already failed, the spooler result is returned
            // without querying the queue.
            if (diagnosticsData.diagnosticDataException != null) return diagnoseInfo;

            try
            {
                int printerStatus = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName).status;

                LoggerUtil.LogInfo($"Get printer status {printerStatus}");
                // The status is stored as hex without a prefix, so a status of 26 is stored as
                // "1A".
                diagnosticsData.PrintSubSystem.printerState = printerStatus.ToString("X");
                diagnosticsData.PrintQueueData.printQueueStatus = printerStatus.ToString("X");


                // The final status starts out equal to the initial one and is overwritten when Fix
                // reads the queue again.
                diagnosticsData.finalPrintQueueData.printQueueStatus = printerStatus.ToString("X");

                if ((printerStatus & (int)PrinterState.Paused) == (int)PrinterState.Paused)
                {
                    isPrinterPaused = true;
                    diagnosticsData.PrintQueueData.isPrinterPaused = "true";
                    UpdateDiagnoseResultInfo(DetectedProblemId.PrinterStatePaused);

                }
                else
                {
                    // Only the not-paused branch fills the final paused flag; for a paused queue,
                    // Fix sets it after trying to resume.
                    diagnosticsData.PrintQueueData.isPrinterPaused = "false";
                    diagnosticsData.finalPrintQueueData.isPrinterPaused = "false";
                }



                // The status must exceed 1 and share at least one bit with the mask constant
                // before each set bit is checked one by one.
                if ((printerStatus > 0x00000001) && ((printerStatus & 0x06FC187E) > 0))
                {
                    foundProblemButUnableToFix = true;
                    UpdatePrinterStatusAllErrors(printerStatus);
                }


            }
            catch (Exception e)
            {
                SetDiagnoseFailed(e);
            }

            LoggerUtil.LogExit();
            return diagnoseInfo;
        }

        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry();
            SetFixResult(FixResult.Success);

            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);

            try
            {
                // Only a paused queue gets a fix attempt. The final paused flag becomes "false"
                // when resume succeeded and "true" when it failed.
                if (isPrinterPaused)
                {
                    var isPrinterResumed = PrintUtil.SetPrinterStateResume(diagnosticsData.PrintQueueData.QueueName);
                    diagnosticsData.finalPrintQueueData.isPrinterPaused = (!isPrinterResumed).ToString().ToLower();
                    UpdateFixResultInfo(isPrinterResumed, DetectedProblemId.PrinterStatePaused, FixActionId.SetPrinterStatusResume);
                }
                // Runs after the resume attempt, so that attempt's outcome is among the entries it
                // scans.
                UpdateFixResultCode();
                // The queue is read again so the final state reflects any resume.
                var printqueueData = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                diagnosticsData.finalPrintSubSystem.printerState = printqueueData.status.ToString("X");
                diagnosticsData.finalPrintQueueData.printQueueStatus = printqueueData.status.ToString("X");


            }
            catch (Exception e)
            {
                SetFixFailed(e);
            }

            LoggerUtil.LogExit();
            return fixInfo;
        }


        /// <summary>
        /// Splits the status into single bits 0 through 30 and handles each set bit separately; for
        /// example, a status of 0xA calls UpdatePrinterStatus with 0x2 and then with 0x8.
        /// </summary>
        private void UpdatePrinterStatusAllErrors(int status)
        {
            int checkBitNumber = 0;
            for (int i = 0; i < 31; i++)
            {
                checkBitNumber = 0x01 << i;
                if ((status & checkBitNumber) > 0) UpdatePrinterStatus(checkBitNumber);
            }
        }

        private void UpdatePrinterStatus(int status)
        {
            LoggerUtil.LogEntry($"status={status}");
            // The map is rebuilt on every call.
            Dictionary<int, DetectedProblemId> statusMapping = new Dictionary<int, DetectedProblemId>()
            {
                {(int)PrinterState.Error, DetectedProblemId.PrinterStateError},
                {(int)PrinterState.PendingDeletion, DetectedProblemId.PrinterStatePendingDeletion},
                {(int)PrinterState.PaperJam, DetectedProblemId.PrinterStatePaperJam},
                {(int)PrinterState.OutOfPaper, DetectedProblemId.PrinterStateOutOfPaper},
                {(int)PrinterState.PaperProblem, DetectedProblemId.PrinterStatePaperProblem},
                {(int)PrinterState.OutputBinFull, DetectedProblemId.PrinterStateOutputBinFull},
                {(int)PrinterState.NotAvailable, DetectedProblemId.PrinterStateNotAvailable},
                {(int)PrinterState.NoToner, DetectedProblemId.PrinterStateNoToner},
                {(int)PrinterState.PagePunt, DetectedProblemId.PrinterStatePagePunt},
                {(int)PrinterState.UserIntervention, DetectedProblemId.PrinterStateUserIntervention},
                {(int)PrinterState.OutOfMemory, DetectedProblemId.PrinterStateOutOfMemory},
                {(int)PrinterState.DoorOpen, DetectedProblemId.PrinterStateDoorOpen},
                {(int)PrinterState.ServerUnknown, DetectedProblemId.PrinterStateServerUnknown},
                {(int)PrinterState.ServerOffline, DetectedProblemId.PrinterStateServerOffline},
                {(int)PrinterState.NeedDriverUpdate, DetectedProblemId.PrinterStateNeedDriverUpdate}
            };

            // Picks the first entry whose key bits are all present in status; with no match,
            // FirstOrDefault yields the enum's default value.
            var detectedProblemId = statusMapping
                .Where(x => (status & x.Key) == x.Key)
                .Select(x => x.Value).FirstOrDefault();
            if (detectedProblemId != DetectedProblemId.NoProblemId)
            {
                UpdateDiagnoseResultInfo(detectedProblemId);
                LoggerUtil.LogInfo($"State {detectedProblemId}");
                if (detectedProblemId == DetectedProblemId.PrinterStatePaused) isPrinterPaused = true;
                else
                {
                    // A recognized error other than a pause gets a fix entry with NoAction and
                    // marks the record as dev-only, since Fix acts only on a paused queue.
                    UpdateFixResultInfo(false, detectedProblemId, FixActionId.NoAction);
                    diagnosticsData.DevOnlyRecord = true;
                }
            }

            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Resets Result to Success, then lets the first relevant entry decide: a NoAction entry
        /// gives FailedAutoFixNotSupported and a failed entry gives Failed, whichever comes first
        /// in the list. With no entries, or none of either kind, Result stays Success.
        /// </summary>
        private void UpdateFixResultCode()
        {
            fixInfo.Result = FixResult.Success;

            if (fixInfo.AttemptedFixActionList != null)
            {
                foreach (var attemptedFix in fixInfo.AttemptedFixActionList)
                {
                    if (attemptedFix.ActionId == FixActionId.NoAction)
                    {
                        fixInfo.Result = FixResult.FailedAutoFixNotSupported;
                        diagnosticsData.DevOnlyRecord = true;
                        return;
                    }
                    else if (attemptedFix.Status == FixActionStatus.Failed)
                    {
                        fixInfo.Result = FixResult.Failed;
                        return;
                    }
                    
                }
            }
        }
    }
}
