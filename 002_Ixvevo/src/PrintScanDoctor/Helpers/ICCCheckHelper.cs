using System;
using System.Threading.Tasks;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// Runs a printer's cloud connection check over its web interface and keeps a per-queue run
    /// count and date in the registry so the check runs only when allowed.
    /// </summary>
    internal static class IccCheckHelper
    {
        /// <summary>
        /// Value written as the run count once a check has polled to an end;
        /// IsReadyToPerformICCCheck treats only a count of 0 as ready, so any nonzero value here
        /// blocks further checks.
        /// </summary>
        internal const Int32 PerformICCCheckFrequency = 1;

        /// <summary>
        /// Polls of the printer's check status before polling gives up: two minutes at one poll
        /// every half second.
        /// </summary>
        internal const Int32 MaxICCStatusPollCount = 240;

        /// <summary>
        /// Gets a valid printer modelname from queue
        /// </summary>
        /// <param name="queueName">printer queue name</param>
        /// <param name="modelName">printer modelname</param>
        /// <returns> Valid printer modelname </returns>
        public static string ModelNameValidation(string queueName, string modelName)
        {
           
            //Model Name will be always empty if MOPRIA returns printer IP, so fetchng from queueName
            if (string.IsNullOrEmpty(modelName) && !string.IsNullOrEmpty(queueName))
            {
                // A null result leaves the caller's empty model name unchanged, so this can still
                // return null or empty.
                string modelNameFromQueue = CommonUtil.GetMatchingMopriaQueueModelName(queueName);
                if (modelNameFromQueue != null)
                {
                    LoggerUtil.LogInfo("Updating print model name with mopria queue name " + modelNameFromQueue);
                    modelName = modelNameFromQueue;
                }
            }
            
            LoggerUtil.LogExit("ICCCheck modelName=" + modelName);
            return modelName;
        }

        /// <summary>
        /// Api to identify a printer is supported for ICC Status API
        /// </summary>
        /// <param name="ipAddress">printer ipAddress</param>
        /// <returns>true if printer is supported for ICC API</returns>
        public static bool IsICCUriSupported(string ipAddress)
        {
            // Check ICC Support for both LFP and MFP printers
            if (!string.IsNullOrEmpty(ipAddress) && HttpUtil.IsICCUriSupported(ipAddress))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// This Api can be used to send HTTP POST request to PrintDevice to start ICC Check
        /// </summary>
        /// <param name="iccStatusResponse">ICCStatus API Response object</param>
        /// <param name="ipAddress">printer ipAddress</param>
        /// <returns>HTTP statusCode</returns>
        public static int SendICCJob(ICCStatusResponse iccStatusResponse, string ipAddress)
        {
            int statusCode = 0;
            try
            {
                // Runs the async post on the thread pool and blocks for it, so the caller waits
                // synchronously; a failure inside surfaces here wrapped in an AggregateException.
                Task<int> taskResult = Task.Run(async () => await HttpUtil.PostDataAsync("/Utilities/ICCJob", ipAddress));
                taskResult.Wait();
                statusCode = taskResult.Result;
            }
            catch (Exception e)
            {
                // On failure the status code stays 0, which PerformICCCheck treats as not
                // accepted, and the error details are written into the caller's response object.
                iccStatusResponse.apiResultCode = ICCResponseCode.FailedInternalError.ToString();
                iccStatusResponse.iccStatus = IccStatus.failedOther.ToString();
                iccStatusResponse.apiFailureErrorContext = "ERROR:[" + e.HResult.ToString("X") + "][" + e.Message + "]";
                LoggerUtil.LogException(e);
            }
            return statusCode;
        }

        /// <summary>
        /// This Api can be used to get ICC Job Status from Print Device
        /// </summary>
        /// <param name="iccStatusResponse">ICCStatus API Response object</param>
        /// <param name="ipAddress">printer ipAddress</param>
        /// <returns>iccStatusResponse object</returns>
        public static ICCStatusResponse GetICCJobStatus(ICCStatusResponse iccStatusResponse, string ipAddress)
        {
            // Starts as a fresh object so the catch block has something to fill in; the
            // iccStatusResponse argument is not read or changed here.
            ICCStatusResponse response = new ICCStatusResponse();
            try
            {
                Task<ICCStatusResponse> taskResult = Task.Run(async () => await HttpUtil.GetIccStatusAsync(ipAddress + "/Utilities/ICCStatus"));
                taskResult.Wait();
                response = taskResult.Result;
            }
            catch (Exception e)
            {
                response.apiResultCode = ICCResponseCode.FailedInternalError.ToString();
                response.iccStatus = IccStatus.failedOther.ToString();
                response.apiFailureErrorContext = "ERROR:[" + e.HResult.ToString("X") + "][" + e.Message + "]";
                LoggerUtil.LogException(e);
            }
            return response;
        }
        
        /// <summary>
        /// This Api can be used to Start and Monitor ICC Check Results
        /// </summary>
        /// <param name="iccStatusResponse">ICCStatus API Response object</param>
        /// <param name="ipAddress">printer ipAddress</param>
        /// <param name="queueName">windows queue name</param>
        public static ICCStatusResponse PerformICCCheck(ICCStatusResponse iccStatusResponse, string ipAddress, string queueName)
        {
            int statusCode = 0;
            try
            {
                statusCode = SendICCJob(iccStatusResponse, ipAddress);
                // The printer may answer 200 or 202 on accepting the job; any other code,
                // including 0 after an exception, is reported as Failed.
                if (200 == statusCode || 202 == statusCode)
                {
                    ICCStatusResponse ResponseFromPrinter;
                    int pollCount = 0;
                    do
                    {
                        // Waits half a second between polls; the loop ends on a break, a forbidden
                        // status or after MaxICCStatusPollCount polls, with the last status kept.
                        System.Threading.Tasks.Task.Delay(500).Wait();
                        //poll icc status response
                        ResponseFromPrinter = GetICCJobStatus(iccStatusResponse, ipAddress);
                        iccStatusResponse.apiResultCode = ResponseFromPrinter.apiResultCode;
                        // A failed poll ends the loop with the printer's result code copied over
                        // but iccStatus left as it was.
                        if (ResponseFromPrinter.apiResultCode != ICCResponseCode.Success.ToString())
                        {
                            //granular api failure reason
                            break;
                        }
                        else if (ResponseFromPrinter.iccStatus.ToUpper().Equals("CHECKFORBIDDEN"))
                        {
                            //no ICC ,let's not ask user about it
                            iccStatusResponse.iccStatus = IccStatus.checkForbidden.ToString();
                            break;
                        }
                        else
                        {
                            iccStatusResponse.failureReason = ResponseFromPrinter.failureReason;
                            // Only a failure reason equal to "connected" counts as connected;
                            // every other reason, including null, is reported as failed.
                            iccStatusResponse.iccStatus = iccStatusResponse.failureReason == IccStatus.connected.ToString() ? IccStatus.connected.ToString() : IccStatus.failed.ToString();
                            // Cancelled or completed ends polling; any other status, such as a
                            // check still running, polls again.
                            if(ResponseFromPrinter.iccStatus.Equals(IccStatus.checkCancelled.ToString())
                                || ResponseFromPrinter.iccStatus.Equals(IccStatus.checkCompleted.ToString()))
                            {
                                break;
                            }
                            
                        }
                    } while (!ResponseFromPrinter.iccStatus.Equals(IccStatus.checkForbidden.ToString()) && ++pollCount < MaxICCStatusPollCount);
                    // Recorded only after the job was accepted, so a rejected or failed send
                    // leaves the check allowed to run again.
                    SetRunCountOfPerformICCCheck(IccCheckHelper.PerformICCCheckFrequency, queueName);
                }
                else
                {
                    iccStatusResponse.apiResultCode = ICCResponseCode.Failed.ToString();
                    iccStatusResponse.iccStatus = IccStatus.failedOther.ToString();
                }
                LoggerUtil.LogInfo("PrintQueueName:" + queueName+", PrintQueueIPAddress:" +ipAddress
                    +",ICC State:" + iccStatusResponse.iccStatus + ", ICC ErrorDetails:" + iccStatusResponse.failureReason 
                    +", ICC Check TimeElapsed:" + iccStatusResponse.apiTimeElapsed + ", ICC API ResultCode:" + iccStatusResponse.iccStatus);
            }
            catch (Exception e)
            {
                iccStatusResponse.apiResultCode = ICCResponseCode.FailedInternalError.ToString();
                iccStatusResponse.iccStatus = IccStatus.failedOther.ToString();
                iccStatusResponse.apiFailureErrorContext = "ERROR:[" + e.HResult.ToString("X") + "][" + e.Message + "]";
                LoggerUtil.LogException(e);
            }
            return iccStatusResponse;
        }

        /// <summary>
        /// Shared by the registry get and set methods so their registry access is serialized.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// This function is to check if the PerformICCCheck count is set to zero
        /// </summary>
        /// <param name="printQueueName">Print queue name </param>
        /// <param name="HPSmartUserOptInValue">Boolean to inidicate the user opt state for ICC check </param>
        /// <returns>Boolean to inidicate  PerformICCCheck can be performed or not </returns>
        public static bool IsReadyToPerformICCCheck(string printQueueName, bool HPSmartUserOptInValue)
        {
            // Without the user's opt-in the registry is never read or written.
            if (!HPSmartUserOptInValue)
            {
                return false;
            }

            //Get Run Count from registry
            PsdrPerformICCCheckResponse response = GetRunCountInfoOfPerformICCCheck(printQueueName);
            // Writes a count of 0 so a run date gets stored, then reads it again; the check is
            // then reported as ready.
            if(response.PerformICCCheckRunDate == "unknown")
            {
                //Once the serivice is restarted, client client app might query the PSDRService with GetICCCheckDetails. 
                //Hence updating the run date with current date to handle the situation, If serivice restart happens.
                SetRunCountOfPerformICCCheck(0, printQueueName);
                response = GetRunCountInfoOfPerformICCCheck(printQueueName);
            }
            // A read that failed, including when the service is not running elevated, returns
            // false.
            if (response != null && response.Result == PsdrPerformICCCheckRunCountResult.Success && response.PerformICCCheckRunCount == 0)
            {
                LoggerUtil.LogInfo("********IsReadyToPerformICCCheck: true"); 
                return true;
            }
            LoggerUtil.LogInfo("********IsReadyToPerformICCCheck: false"); 
            return false;
        }

        /// <summary>
        /// Returns whole days from the stored dd/MM/yyyy date to now; on a parse failure the date
        /// is DateTime.MinValue, giving a very large count, and on any exception it returns 0.
        /// </summary>
        private static int GetNumberOfDaysElapsed(string LastRunDateTime)
        {
            LoggerUtil.LogEntry(); 
            int NumberofDaysElapsed = 0;
            try
            {
                DateTime currentDate = System.DateTime.Now;
                LoggerUtil.LogInfo("Today's Date = " + currentDate.ToString("dd/MM/yyyy"));

                DateTime RegDateTime;
                var Format = "dd/MM/yyyy";
                // The stored date always uses "/", so it is read with the invariant culture.
                if (!DateTime.TryParseExact(LastRunDateTime, Format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out RegDateTime))
                {
                    LoggerUtil.LogInfo("The Registered Date and time is not in the input format"); 
                }
                
                LoggerUtil.LogInfo("Registered Date = " + RegDateTime.ToString("dd/MM/yyyy"));
                
                NumberofDaysElapsed = (currentDate - RegDateTime).Days;
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit(string.Format("NumberofDaysElapsed : {0}", NumberofDaysElapsed)); 
            return NumberofDaysElapsed;
        }

        
        /// <summary>
        /// True when the elapsed days are a multiple of the frequency; for example 4 days with
        /// frequency 2 gives true, 3 gives false. A frequency of 0 throws inside the try, is
        /// logged, and returns false.
        /// </summary>
        private static bool IsPerformICCCheckThresholdReached(int numberofDaysElapsed, int PerformICCCheckFrequency)
        {
            LoggerUtil.LogEntry();
             
            bool bPerformICCCheckeFrequencyThresholdReached = false;
            try
            {
                // Zero elapsed days always counts as reached.
                if(numberofDaysElapsed % PerformICCCheckFrequency == 0)
                {
                    bPerformICCCheckeFrequencyThresholdReached = true;
                }
            }
            catch(Exception e)
            {
                LoggerUtil.LogException(e); 
            }
            LoggerUtil.LogExit(string.Format("PerformICCCheckeFrequencyThresholdReached = {0}", bPerformICCCheckeFrequencyThresholdReached)); 
            return bPerformICCCheckeFrequencyThresholdReached;
        }

        /// <summary>
        /// This function is to set the PerformICCCheck count to store it in registry
        /// </summary>
        /// <param name="PerformICCCheckRunCount">integer containing PerformICCCheck count </param>
        /// <param name="printQueueName">printer queue name</param>
        /// <returns> boolean containing the response for success or failure of the operation </returns>
        public static bool SetRunCountOfPerformICCCheck(int PerformICCCheckRunCount, string printQueueName)
        {

            LoggerUtil.LogEntry();
             
            Boolean bRet = false;
            // Ensure that PSDr Service is running in elevated mode
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                return bRet;
            }
            
            // Take lock so that read-modify-write below happens in thread safe manner
            lock (lockObj)
            {
                //Setting run count to registry
                bRet = RegistryHelper.SetRunCountRegistryValueOfPerformICCCheck(PerformICCCheckRunCount, printQueueName);
            }

            LoggerUtil.LogExit(); 
            return bRet;
        }

        /// <summary>
        /// This function is to get the PerformICCCheck count from registry
        /// </summary>
        /// <param name="printQueueName">printer queue name</param>
        /// <returns> PsdrPerformICCCheckResponse</returns>
        public static PsdrPerformICCCheckResponse GetRunCountInfoOfPerformICCCheck(string printQueueName)
        {
            LoggerUtil.LogEntry();

            PsdrPerformICCCheckResponse response = new PsdrPerformICCCheckResponse();
            
            // Ensure that PSDr Service is running in elevated mode
            if (!PsdrServiceHelper.EnsurePsdrServiceIsRunningInElevatedMode())
            {
                response.UpdateResponse(PsdrPerformICCCheckRunCountResult.PSDrServiceNotRunning);
                return response;
            }

            // Take lock so that read-modify-write below happens in thread safe manner
            lock (lockObj)
            {
                // Set the Output Parameters
                RegistryHelper.GetRunCountRegistryValueForPerformICCCheck(response, printQueueName);
            }

            LoggerUtil.LogExit(); 
            return response;
        }
    }
}
