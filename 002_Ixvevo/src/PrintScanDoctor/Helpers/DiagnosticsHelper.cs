/*
 * Runs diagnostic tests one at a time, either singly or as a group, and returns one response
 * object per test. RunMultipleTests resolves a missing print queue name from the serial number,
 * then calls RunDiagnostics for each chosen test id. Each RunDiagnostics call validates its inputs
 * and makes sure the service runs elevated. It then queues the test behind the previous one on
 * lastTestTask and waits up to that test's own timeout. lockObj is held both around the group loop
 * and around each single run. C# locks are re-entrant on the same thread, so the nested lock does
 * not block a group run, while other threads wait their turn.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvevo.PrintScanDoctor.Helpers
{

    internal static class DiagnosticsHelper
    {

        private static readonly object lockObj = new object();

        /// <summary>
        /// The last test started. Each test starts only after it has ended, so a test that outran
        /// its timeout never overlaps the next one.
        /// </summary>
        private static Task lastTestTask = Task.CompletedTask;

        /// <summary>
        /// The checks run in a fixed order and only the first one that fails is written into the
        /// response. For example, a request with a serial number but no queue name, for any test
        /// other than PrinterDiscovery, stops at RetrievePrintQueueNameFailed before the queue name
        /// itself is checked.
        /// </summary>
        internal static bool ValidateRunDiagnosticsApiInputs(PsdrTestRequest request, PsdrTestResponse response)
        {
            bool isValid = true;
            if (!PsdrServiceHelper.CanRunDiagnostics())
            {
                response.SetDiagnoseFailed(DiagnoseResult.DiagnosticsNotSupported, $"Diagnostics is not supported on this system.");
                isValid = false;
            }
            else if (!Enum.IsDefined(typeof(TestId), request.Id))
            {
                response.SetDiagnoseFailed(DiagnoseResult.InvalidTestId, $"Invalid test id provided");
                isValid = false;
            }
            else if (string.IsNullOrWhiteSpace(request.PrintQueueName) && !string.IsNullOrWhiteSpace(request.SerialNumber)
                    && request.Id != TestId.PrinterDiscovery)
            {
                response.SetDiagnoseFailed(DiagnoseResult.RetrievePrintQueueNameFailed,
                    $"Unable to retrieve Print Queue Name from Serial Number");
                isValid = false;
            }
            else if (!CommonUtil.IsValidPrintQueue(request))
            {
                response.SetDiagnoseFailed(DiagnoseResult.InvalidPrintQueueName,
                    $"Invalid print queue name provided");
                isValid = false;
            }
            else if (PsdrServiceHelper.GetUACResponse() == UacResponse.Declined)
            {
                response.SetDiagnoseFailed(DiagnoseResult.UserDeclinedUAC, "Desktop extension is not running because user declined the UAC prompt");
                isValid = false;
            }
            else if (PsdrServiceHelper.GetUACResponse() == UacResponse.Timeout)
            {
                response.SetDiagnoseFailed(DiagnoseResult.DesktopExtensionNotRunning,
                    "Desktop extension is not running because either process launch API failed or UAC prompt was not answered within 30 seconds");
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Validation and elevation failures return at once without taking the lock. Otherwise the
        /// stopwatch starts before the lock, so the elapsed time covers both the wait for the lock
        /// and the test run.
        /// </summary>
        internal static PsdrTestResponse RunDiagnostics(PsdrTestRequest request)
        {
            LoggerUtil.LogEntry($"Id={request.Id}, queueName={request.PrintQueueName}, serialNumber={request.SerialNumber}" +
                                $", Type={request.Type}");

            var response = new PsdrTestResponse(request.Id);
            if (!ValidateRunDiagnosticsApiInputs(request, response))
            {
                return response;
            }

            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                // Elevation failures report the UAC outcome with a zero elapsed-time string and
                // skip the stopwatch.
                response.SetDiagnoseFailed(PsdrServiceHelper.GetUACResponse(), PsdrServiceHelper.GetTimeElapsedString(0));
                return response;
            }

            Stopwatch stopWatch = Stopwatch.StartNew();
            lock (lockObj)
            {
                try
                {
                    // The timeout depends on the test id, so each test in a group gets its own
                    // limit.
                    var timeout = response.GetPsdrTestTimeOutValueInMilliSeconds(request.Id);
                    var testResponse = response;
                    // If the wait times out, the task is not cancelled and runs on into its own
                    // response object; the caller gets a fresh one that reports the timeout.
                    lastTestTask = lastTestTask.ContinueWith(previousTest =>
                    {
                        var multiIssue = new DiagnosticsRunner(request);
                        multiIssue.RunDiagnostics(testResponse);
                    }, TaskScheduler.Default);
                    // Wait also throws if the test task faulted, and the catch below then records
                    // that exception on the original response.
                    if (!lastTestTask.Wait(timeout))
                    {
                        response = new PsdrTestResponse(request.Id);
                        response.SetDiagnoseFailed(DiagnoseResult.OperationTimedout, "Operation could not be completed before timeout.");
                        response.FixInfo.Result = FixResult.OperationTimedout;
                    }
                }
                catch (Exception e)
                {
                    response.SetDiagnoseFailed(LoggerUtil.AddErrorContext(e));
                }

            }
            // The elapsed time is set on whichever response is returned, including the fresh one
            // built after a timeout.
            response.TimeElapsed = PsdrServiceHelper.StopTimerAndGetTimeElapsed(stopWatch);
            LoggerUtil.LogExit($"[Response] TestID={response.Id}, DiagnoseInfoResult={response.DiagnoseInfo.Result}" +
              $", FixInfoResult={response.FixInfo.Result}");
            return response;
        }

        /// <summary>
        /// Copies the group's queue name, serial number and type into a single-test request, so
        /// every test in a group targets the same printer.
        /// </summary>
        internal static PsdrTestResponse RunDiagnostics(TestId testID, PsdrGroupTestRequest groupTestRequest)
        {
            return RunDiagnostics(new PsdrTestRequest()
            {
                Id = testID,
                PrintQueueName = groupTestRequest.PrintQueueName,
                SerialNumber = groupTestRequest.SerialNumber,
                Type = groupTestRequest.Type
            });
        }

        /// <summary>
        /// Returns null when the request is null, when its Id is neither All nor Multiple, or when
        /// Multiple comes with a null or empty IdList. Callers must therefore handle null rather
        /// than an empty list.
        /// </summary>
        internal static IList<PsdrTestResponse> RunMultipleTests(PsdrGroupTestRequest groupRequest)
        {
            LoggerUtil.LogEntry();
            IList<PsdrTestResponse> grpResults = null;

            // Cleared at the start of every group run, before the null check, so its value from an
            // earlier run does not carry into this one.
            DeviceUtil.IsDevNodeRetryDone = false;

            if (groupRequest == null)
            {
                LoggerUtil.LogInfo($"GroupTestRequest can not be null. Exiting...");
                return grpResults;
            }

            if (string.IsNullOrWhiteSpace(groupRequest.PrintQueueName) && !string.IsNullOrWhiteSpace(groupRequest.SerialNumber))
            {
                // If the lookup leaves the name null or blank, each test other than
                // PrinterDiscovery then fails validation with RetrievePrintQueueNameFailed.
                QueueNameMapHelper.RetrievePrintQueueNamefromSerialNumber(groupRequest.SerialNumber, out var queueName);
                groupRequest.PrintQueueName = queueName;
            }

            LoggerUtil.LogInfo($"Name={groupRequest.PrintQueueName}, SerialNumber={groupRequest.SerialNumber}");

            lock (lockObj)
            {
                //Run All Diagnostics, if it's called by MultipleTest API with All TestId 
                if (GroupTestId.All == groupRequest.Id)
                {
                    grpResults = new List<PsdrTestResponse>();
                    // Enum.GetValues returns the values sorted by their numeric value, so All runs
                    // every defined test in that order, one after another.
                    var testIds = Enum.GetValues(typeof(TestId));
                    foreach (TestId testID in testIds)
                    {
                        var psdrResult = RunDiagnostics(testID, groupRequest);
                        grpResults.Add(psdrResult);
                    }
                }
                //Run diagnostics one by one for given testIds, if it's called by MultipleTest API
                else if (GroupTestId.Multiple == groupRequest.Id && groupRequest.IdList != null)
                {
                    // Tests run in list order, and a duplicate id runs again and adds its own
                    // response.
                    foreach (TestId testID in groupRequest.IdList)
                    {
                        if (grpResults == null)
                        {
                            grpResults = new List<PsdrTestResponse>();
                        }

                        var psdrResult = RunDiagnostics(testID, groupRequest);
                        grpResults.Add(psdrResult);
                    }
                }
            }
            LoggerUtil.LogExit();
            return grpResults;
        }
    }
}
