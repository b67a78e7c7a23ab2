/*
 * Diagnose reports NoProblemFound plus the shared spooler-running result, and Fix reports Success
 * plus the shared spooler fix result; no driver state is read or changed.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    class DriverIssue : Issue
    {
        private DiagnosticsData diagnosticsData;

        public DriverIssue(DiagnosticsData diagnosticsData, TestId testID)
        {
            this.testID = testID;
            this.diagnosticsData = diagnosticsData;
        }

        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry(LoggerUtil.EntryExitDebugLevel);

            SetDiagnoseResult(DiagnoseResult.NoProblemFound);
            UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);

            // Both paths return the same diagnoseInfo; the early return only skips the exit log.
            if (diagnosticsData.diagnosticDataException != null)
            {
                return diagnoseInfo;
            }           

            LoggerUtil.LogExit(LoggerUtil.EntryExitDebugLevel);
            return diagnoseInfo;
        }

        public override PsdrFixInfo Fix()
        {
            LoggerUtil.LogEntry(LoggerUtil.EntryExitDebugLevel);

            SetFixResult(FixResult.Success);
            UpdateEnsureSpoolerRunningFixResult(diagnosticsData);

            LoggerUtil.LogExit(LoggerUtil.EntryExitDebugLevel);
            return fixInfo;
        }
    }
}
