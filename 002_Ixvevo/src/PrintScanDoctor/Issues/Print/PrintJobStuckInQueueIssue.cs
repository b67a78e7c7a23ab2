/*
 * Finds print jobs that stay in a queue and tries to clear them. Diagnose reads the queue's job
 * count and status. If jobs are present and the status is nonzero, it rechecks a few times before
 * it reports JobsStuckInPrintQueue. The last count it reads stays in the jobsInQueue field, and
 * Fix relies on it, so Fix only clears anything after Diagnose has run on the same instance. Fix
 * tries a full clear first, then an age-based clear, and finally records the queue's job count and
 * status as the final state.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    class PrintJobStuckInQueueIssue: Issue
    {
        DiagnosticsData diagnosticsData;
        int jobsInQueue;
        int printQueueStatus;

        public PrintJobStuckInQueueIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.diagnosticsData = diagnosticsData;
            this.testID = testID; 
        }

        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry();

            SetDiagnoseResult(DiagnoseResult.NoProblemFound);
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            // When this early return is taken, jobsInQueue stays 0, so a later Fix skips clearing
            // entirely.
            if (diagnosticsData.diagnosticDataException != null || diagnosticsData.PrintQueueData.IsRoamQueue)
            {
                return diagnoseInfo;
            }

            try
            {
                PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                jobsInQueue = printQueueInfo.jobsCount;
                printQueueStatus = printQueueInfo.status;
                // The first count read is what goes into the diagnostics data, even if a recheck
                // below later finds the queue empty.
                diagnosticsData.PrintQueueData.numJobsStuckInQueue = jobsInQueue;
                LoggerUtil.LogInfo($"Get print jobs count {jobsInQueue}");

                // Both conditions are needed: for example, 3 jobs with status 0 are treated as
                // normal and nothing is reported.
                if (jobsInQueue > 0 && printQueueStatus != 0)
                {
                    // Up to four rechecks, 5 seconds apart, so the caller waits about 20 seconds
                    // at most; an empty queue ends the loop early.
                    for (int retry = 0; retry < 4; retry++)
                    {
                        // Blocks the calling thread for the whole delay rather than yielding it.
                        Task.Run(async () => { await Task.Delay(5 * 1000); }).Wait();
                        printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                        jobsInQueue = printQueueInfo.jobsCount;
                        printQueueStatus = printQueueInfo.status;
                        if (jobsInQueue == 0)
                        {
                            break;
                        }
                    }

                    // double check for any jam jobs due to any delay
                    if (jobsInQueue > 0 && printQueueStatus != 0)
                    {
                        LoggerUtil.LogInfo($"print Queue Status during diagnosis {printQueueStatus}");
                        UpdateDiagnoseResultInfo(DetectedProblemId.JobsStuckInPrintQueue, $"Jobs were found stuck in the queue [count {jobsInQueue}]");
                    }
                }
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

            SetFixResult(FixResult.Success);
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);
            // When jobsInQueue is 0, the values read here are the ones written to the final state
            // below.
            PrintQueueInfo printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
            try
            {
                // jobsInQueue holds the count from Diagnose's last recheck, not a fresh reading.
                if (jobsInQueue > 0)
                {
                    bool clearPrintJobResult;
                    // The return value says whether this clearing path applied; the out value says
                    // whether the clear succeeded.
                    if (PrintUtil.CheckAndClearAllPrintJobs(diagnosticsData.PrintQueueData.QueueName, out clearPrintJobResult))
                    {
                        UpdateFixResultInfo(clearPrintJobResult, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.ClearAllPrintJobs, null);
                        printQueueInfo = PrintUtil.GetPrintQueueInfoAfterWaitTime(diagnosticsData.PrintQueueData.QueueName);
                    }
                    else 
                    {
                        bool clearPrintJobResult1;
                        if (PrintUtil.CheckAgeAndClearPrintJobs(diagnosticsData.PrintQueueData.QueueName, out clearPrintJobResult1))
                        {
                            UpdateFixResultInfo(clearPrintJobResult1, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.ClearAllPrintJobs, null);
                            printQueueInfo = PrintUtil.GetPrintQueueInfoAfterWaitTime(diagnosticsData.PrintQueueData.QueueName);
                        }
                        else
                        {
                            // Neither helper applied, so the problem is recorded as unfixed.
                            UpdateFixResultInfo(false, DetectedProblemId.JobsStuckInPrintQueue, FixActionId.NoAction, null);
                            printQueueInfo = PrintUtil.GetPrintQueueInfo(diagnosticsData.PrintQueueData.QueueName);
                            diagnosticsData.DevOnlyRecord = true;
                        }
                    }
                }

                diagnosticsData.finalPrintQueueData.numJobsStuckInQueue = printQueueInfo.jobsCount;
                // Status is stored as uppercase hexadecimal; for example, status 128 becomes "80".
                diagnosticsData.finalPrintQueueData.printQueueStatus = printQueueInfo.status.ToString("X");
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
