using System;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Print;

namespace Ixvevo.PrintScanDoctor
{
    class DiagnosticsRunner
    {
        private readonly PsdrTestRequest request;

        private readonly DiagnosticsData diagnosticsData;

        public DiagnosticsRunner(PsdrTestRequest request)
        {
            this.request = request;
            this.diagnosticsData = new DiagnosticsData(request.PrintQueueName);
        }

        internal void RunDiagnostics(PsdrTestResponse response)
        {
            // A TestId with no matching case gives null, which is reported below as a failed
            // diagnose instead of throwing.
            Issue testIssue = GetDiagnosticsObject(response.Id);
            try
            {
                /// Call the function to reset the daily diagonose and fix run count to 0 for the last run day
                if (!TaskSchedulerUtil.IsSameDay(diagnosticsData.PrintQueueData.diagonoseAndFixLastRunTime))
                {
                    PrintUtil.SetPrinterDiagonoseAndFixRunCountInfo(diagnosticsData.PrintQueueData.QueueName, 0);
                }
                /// Return if daily diagonose and fix run count reached 50 for the day
                else if (diagnosticsData.PrintQueueData.diagonoseAndFixDailyRunCount >= 50)
                {
                    return;
                }
            }
            catch (Exception)
            {
                //Not doing anything, will not break existing functionality
            }

            // If Issue object is null, report the diagnose as failed.
            if (testIssue != null)
            {
                #region Diagnose
                try // try to diagnose
                {
                    response.DiagnoseInfo = testIssue.Diagnose();
                }
                catch (Exception ex) // Diagnose failed unexpectedly.
                {
                    response.SetDiagnoseFailed(LoggerUtil.AddErrorContext(ex,
                        "RunDiagnostics", @"F:\jnks\workspace\Modern_Psdr_Master_UCDE\PrintScanDoctorLibrary\PrintScanDoctor\Issues\TestRunner.cs", 61));
                }
                #endregion

                #region Fix
                // A fix runs only for Common tests and only when the diagnose found a problem. If
                // Diagnose threw, DiagnoseInfo depends on what SetDiagnoseFailed left behind.
                if (request.Type == TestType.Common
                    && DiagnoseResult.ProblemFound == response.DiagnoseInfo.Result)
                {
                    try // try to fix
                    {
                        response.FixInfo = testIssue.Fix();
                    }
                    catch (Exception ex) // Fix failed unexpectedly.
                    {
                        response.SetFixFailed(LoggerUtil.AddErrorContext(ex,
                            "RunDiagnostics", @"F:\jnks\workspace\Modern_Psdr_Master_UCDE\PrintScanDoctorLibrary\PrintScanDoctor\Issues\TestRunner.cs", 72));
                    }
                }
                #endregion
            }
            else
            {
                Exception exception = new Exception("Received null issue object");
                response.SetDiagnoseFailed(LoggerUtil.AddErrorContext(exception,
                        "RunDiagnostics", @"F:\jnks\workspace\Modern_Psdr_Master_UCDE\PrintScanDoctorLibrary\PrintScanDoctor\Issues\TestRunner.cs", 79));
            }
            //Setting the diagnostics data in response object, this will be used to log the diagnostics data into the csv file.
            response.diagnosticsData = diagnosticsData;
        }

        /// <summary>
        /// Return proper Issue class by comparing with testId
        /// </summary>
        /// <param name="testId"></param>
        /// <returns></returns>
        private Issue GetDiagnosticsObject(TestId testId)
        {
            // Stays null for any TestId not listed in the switch.
            Issue result = null;
            switch (testId)
            {
                case TestId.PrintSpooler:
                    result = new PrintSpoolerIssue(diagnosticsData, testId);
                    break;

                case TestId.PrintJobStuckInQueue:
                    result = new PrintJobStuckInQueueIssue(diagnosticsData, testId);
                    break;

                case TestId.PrinterOffline:
                    result = new PrinterOfflineIssue(diagnosticsData, testId);
                    break;

                case TestId.PrintQueueErrors:
                    result = new PrintQueueIssue(diagnosticsData, testId);
                    break;

                case TestId.PortMismatch:
                    result = new PortMismatchIssue(diagnosticsData, testId);
                    break;

                case TestId.DriverCheck:
                    result = new DriverIssue(diagnosticsData, testId);
                    break;

                case TestId.DeviceManager:
                    result = new DeviceManagerIssue(diagnosticsData, testId);
                    break;
            }
            return result;
        }
    }
}
