/*
 * Checks that the print spooler service is set to start automatically; in Fix it sets the startup
 * type to automatic and then makes sure the spooler runs. Diagnose stores the startup type it read
 * in spoolerServiceStartupType, and Fix uses that value to decide whether to change the setting.
 * Both methods record initial and final values in the shared diagnostics data.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

using System;

namespace Ixvevo.PrintScanDoctor.Issues.Print
{
    class PrintSpoolerIssue : Issue
    {
        /// <summary>
        /// Kept between Diagnose and Fix; if Diagnose never ran it stays 0, which is not Auto, so
        /// Fix then tries to set it.
        /// </summary>
        internal UInt64 spoolerServiceStartupType;

        DiagnosticsData diagnosticsData;
     
        public PrintSpoolerIssue(DiagnosticsData diagnosticsData, TestId testId)
        {
            this.testID = testId;
            this.diagnosticsData = diagnosticsData;
        }

        public override PsdrDiagnoseInfo Diagnose()
        {
            LoggerUtil.LogEntry();
            SetDiagnoseResult(DiagnoseResult.NoProblemFound);

            try
            {
                UpdateEnsureSpoolerRunningDiagnoseResult(diagnosticsData);
                // When the data gathering failed earlier, the startup type is not read, so the
                // field keeps its initial value.
                if (diagnosticsData.diagnosticDataException != null) return diagnoseInfo;

                this.spoolerServiceStartupType = ServiceUtil.GetServiceStartupType(ServiceName.Spooler);
                this.diagnosticsData.PrintSubSystem.spoolerServiceStartUpType = ServiceStartupType.GetTypeName(spoolerServiceStartupType);
                LoggerUtil.LogInfo($"Check spooler service start type {spoolerServiceStartupType}");
                if ((spoolerServiceStartupType != ServiceStartupType.Auto))
                {
                    UpdateDiagnoseResultInfo(DetectedProblemId.SpoolerServiceStartupTypeNotAuto);
                }
                else
                {
                    // When the type is already Auto, the final value is filled here, so the final
                    // record holds it even if Fix is never called.
                    this.diagnosticsData.finalPrintSubSystem.spoolerServiceStartUpType = ServiceStartupType.GetTypeName(spoolerServiceStartupType);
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
            try
            {
                // Uses the value saved by Diagnose rather than reading it again.
                if ((spoolerServiceStartupType != ServiceStartupType.Auto))
                {
                    var isStartupTypeSet = ServiceUtil.SetServiceStartupType(ServiceName.Spooler, ServiceStartupType.Auto);
                    LoggerUtil.LogInfo($"Set spooler service start type {isStartupTypeSet}");
                    UpdateFixResultInfo(isStartupTypeSet, DetectedProblemId.SpoolerServiceStartupTypeNotAuto, FixActionId.SetSpoolerServiceStartupTypeAuto);
                }
                // The type is read back after any change, so the final record shows the actual
                // type rather than the one requested; this also runs when no change was needed.
                spoolerServiceStartupType = ServiceUtil.GetServiceStartupType(ServiceName.Spooler);
                diagnosticsData.finalPrintSubSystem.spoolerServiceStartUpType = ServiceStartupType.GetTypeName(spoolerServiceStartupType);
                // Runs on every Fix call, whether or not the startup type changed; the returned
                // process id is discarded.
                ServiceUtil.EnsureSpoolerRunning(out var pid);
                var spoolerfinalStatus = ServiceUtil.GetServiceStatus(ServiceName.Spooler);
                diagnosticsData.finalPrintSubSystem.spoolerState = WinServiceState.GetServiceStateName(spoolerfinalStatus);
                // Called only after the final spooler state has been recorded.
                UpdateEnsureSpoolerRunningFixResult(diagnosticsData);
            }
            catch (Exception e)
            {
                SetFixFailed(e);
            }

            LoggerUtil.LogExit();
            return fixInfo;
        }


    }
}
