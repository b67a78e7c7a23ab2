/*
 * Provides a shared base for diagnostic issues that build up a diagnose result and a fix result as
 * lists of detected problems and attempted fix actions. Subclasses override Diagnose and Fix,
 * while the base versions just return the objects built so far. Helpers check the spooler service
 * and the printer and USB device nodes during diagnosis, and matching helpers later record fix
 * results. The device-node states and enabled flags captured by EnsureDeviceNodeisEnabled are read
 * by UpdateDeviceNodeEnabledResult, so the two must run in that order on the same instance.
 */
namespace Ixvevo.PrintScanDoctor.Issues
{
	using System;
	using System.Collections.Generic;
	using Enums;
	using Ixvevo.PrintScanDoctor.Issues.Utils;
    using Ixvevo.PrintScanDoctor.Issues.Shared;
    using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK;

    internal abstract class Issue
    {
        /// <summary>
        /// Created in the constructor and never replaced, so the helpers below can always mutate
        /// them; Diagnose and Fix hand back these same instances.
        /// </summary>
        protected PsdrDiagnoseInfo diagnoseInfo;  
        protected PsdrFixInfo fixInfo;

        /// <summary>
        /// Filled through out parameters in EnsureDeviceNodeisEnabled. The USB pair is set only for
        /// ports starting with "usb", and otherwise keeps its default values, which
        /// UpdateDeviceNodeEnabledResult never consults because it applies the same port test.
        /// </summary>
        protected DeviceStatus printerDevNodeState;
        protected DeviceStatus usbDevNodeState;
        protected bool isPrinterDevNodeEnabled;
        protected bool isUsbDevNodeEnabled;

        public TestId testID { get; set; }

        protected Issue()
        {
            diagnoseInfo = new PsdrDiagnoseInfo();
            fixInfo = new PsdrFixInfo();
        }

        public virtual PsdrDiagnoseInfo Diagnose()
        {
            return diagnoseInfo;
        }

        public virtual PsdrFixInfo Fix()
        {
            return fixInfo;
        }

        protected virtual void UpdateEnsureSpoolerRunningDiagnoseResult(DiagnosticsData diagnosticsData)
        {
            // An exception captured while gathering data marks the diagnosis as failed and stops,
            // so the spooler state is not inspected.
            if (diagnosticsData.diagnosticDataException != null)
            {
                SetDiagnoseFailed(diagnosticsData.diagnosticDataException);
                return;
            }

            // A null or empty state is treated as unknown and reports nothing. Only a known state
            // other than exactly "Running" (a case-sensitive comparison) adds SpoolerNotRunning.
            if (!string.IsNullOrEmpty(diagnosticsData.PrintSubSystem.spoolerState) &&
                    !diagnosticsData.PrintSubSystem.spoolerState.Equals("Running"))
            {
                UpdateDiagnoseResultInfo(DetectedProblemId.SpoolerNotRunning);
            }
        }

        protected virtual void UpdateEnsureSpoolerRunningFixResult(DiagnosticsData diagnosticsData)
        {
            // Reads the status fresh after any fix attempt and stores its name in
            // finalPrintSubSystem, leaving the diagnosis-time PrintSubSystem untouched for the
            // comparison below.
            UInt64 currentStatus = ServiceUtil.GetServiceStatus("Spooler");
            diagnosticsData.finalPrintSubSystem.spoolerState = WinServiceState.GetServiceStateName(currentStatus);

            // Compares the state read during diagnosis, not the one just refreshed above, so a fix
            // entry is recorded only when diagnosis reported the spooler not running (a known
            // state other than "Running"); its status comes from the fresh read, where a running
            // spooler counts as started.
            if (!string.IsNullOrEmpty(diagnosticsData.PrintSubSystem.spoolerState) &&
                    !diagnosticsData.PrintSubSystem.spoolerState.Equals("Running"))
            {
                UpdateFixResultInfo((currentStatus == NTServiceState.ENServiceRunning), DetectedProblemId.SpoolerNotRunning, FixActionId.StartSpoolerService);
            }
        }

        protected virtual void EnsureDeviceNodeisEnabled(DiagnosticsData diagnosticsData)
        {
            // Roaming queues are skipped here and in UpdateDeviceNodeEnabledResult, so the
            // device-node fields keep their defaults for them.
            if (diagnosticsData.PrintQueueData.IsRoamQueue)
            {
                return;
            }

            // Any state other than DeviceInstanceNotDisabled counts as a problem. The printer and
            // USB checks use the same problem id, so one diagnosis can record two identical
            // entries.
            isPrinterDevNodeEnabled = DeviceUtil.EnsurePrinterDeviceNodeisEnabled(diagnosticsData, out printerDevNodeState);
            if (printerDevNodeState != DeviceStatus.DeviceInstanceNotDisabled)
            {
                UpdateDiagnoseResultInfo(DetectedProblemId.DeviceInstanceIsDisabled);
            }

            // The port name is lowercased before the prefix test, so "USB001" becomes "usb001" and
            // matches.
            if (diagnosticsData.PrintQueueData.QueueCreationTimePortName.ToLower().StartsWith("usb"))
            {
                isUsbDevNodeEnabled = DeviceUtil.EnsureUSBDeviceNodeisEnabled(diagnosticsData, out usbDevNodeState);
                if (usbDevNodeState != DeviceStatus.DeviceInstanceNotDisabled)
                {
                    UpdateDiagnoseResultInfo(DetectedProblemId.DeviceInstanceIsDisabled);
                }
            }
        }

        protected virtual void UpdateDeviceNodeEnabledResult(DiagnosticsData diagnosticsData)
        {
            if (diagnosticsData.PrintQueueData.IsRoamQueue)
            {
                return;
            }

            // Mirrors diagnosis: an entry is added only for a node that was not reported as not
            // disabled. Its status is the enabled flag captured during diagnosis and is not
            // re-read.
            if (printerDevNodeState != DeviceStatus.DeviceInstanceNotDisabled)
            {
                UpdateFixResultInfo(isPrinterDevNodeEnabled,
                                    DetectedProblemId.DeviceInstanceIsDisabled,
                                    FixActionId.DeviceEnable);
            }

            if (diagnosticsData.PrintQueueData.QueueCreationTimePortName.ToLower().StartsWith("usb") &&
                usbDevNodeState != DeviceStatus.DeviceInstanceNotDisabled)
            {
                UpdateFixResultInfo(isUsbDevNodeEnabled,
                                    DetectedProblemId.DeviceInstanceIsDisabled,
                                    FixActionId.DeviceEnable);
            }
        }

        public void SetDiagnoseFailed(Exception ae)
        {
            diagnoseInfo.SetDiagnoseFailed(ae);
        }

        public void SetFixFailed(Exception ae)
        {
            fixInfo.SetFixFailed(ae);
        }

        public void SetDiagnoseResult(DiagnoseResult result)
        {
            diagnoseInfo.Result = result;
        }

        public void SetFixResult(FixResult result)
        {
            fixInfo.Result = result;
        }   

        /// <summary>
        /// This overload only stores the address; it adds no action entry and leaves the overall
        /// result unchanged.
        /// </summary>
        public void UpdateFixResultInfo(string ipAddress)
        {
            fixInfo.IPAddress = ipAddress;
        }
        public void UpdateFixResultInfo(bool status,
                                        DetectedProblemId problemId,
                                        FixActionId actionId,
                                        string actionStr = null)
        {      
            // The list is created lazily when the first action is recorded.
            fixInfo.AttemptedFixActionList = fixInfo.AttemptedFixActionList ?? new List<FixActionInfo>();
                                            
            FixActionInfo fixActionInfo = new FixActionInfo();
            fixActionInfo.ProblemId = problemId;
            fixActionInfo.ActionId = actionId;
            // When no text is supplied, the default message is looked up by action id.
            fixActionInfo.ActionStr = actionStr ?? Messages.ActionMessages[actionId];
            fixActionInfo.Status = status ? FixActionStatus.Fixed : FixActionStatus.NotFixed;

			// A failed action forces the overall result to Failed, but a success never resets it.
			// For example, a failure followed by a success still leaves the result Failed.
			if (!status)
            {
                fixInfo.Result = FixResult.Failed;
            }            

            fixInfo.AttemptedFixActionList.Add(fixActionInfo);
            LoggerUtil.LogInfo("Added FixAction to AttemptedFixActionList.....");
            LoggerUtil.LogInfo("===> Problem Id  = [" + fixActionInfo.ProblemId.ToString() + "]");
            LoggerUtil.LogInfo("===> ActionId  = [" + fixActionInfo.ActionId.ToString() + "]");
            LoggerUtil.LogInfo("===> ActionStr = [" + fixActionInfo.ActionStr + "]");
            LoggerUtil.LogInfo(string.Format("===> Result    = [{0}]", fixActionInfo.Status));
            LoggerUtil.LogInfo(string.Format("===> Overall Fix Result    = [{0}]", fixInfo.Result));
        }

        public void UpdateDiagnoseResultInfo(DetectedProblemId problemId,
                                             string problemStr = null)
        {
            // Recording any problem marks the diagnosis ProblemFound. Nothing here clears it, so
            // later entries only add to the list.
            diagnoseInfo.Result = DiagnoseResult.ProblemFound;
            diagnoseInfo.DetectedProblemList = diagnoseInfo.DetectedProblemList ?? new List<DetectedProblemInfo>();

            DetectedProblemInfo problemInfo = new DetectedProblemInfo();
            problemInfo.ProblemId = problemId;
            problemInfo.ProblemStr = problemStr ?? Messages.ProblemMessages[problemId];            
            SetDiagnoseResult(DiagnoseResult.ProblemFound);

            diagnoseInfo.DetectedProblemList.Add(problemInfo);
            LoggerUtil.LogInfo("Added problemInfo to DetectedProblemList.....");
            LoggerUtil.LogInfo("===> ProblemId  = [" + problemId.ToString() + "]");
            LoggerUtil.LogInfo("===> ProblemStr = [" + problemInfo.ProblemStr + "]");
        }
    }
}
