using Ixvevo.PrintScanDoctor.Issues.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Matches one offline print queue to a discovered printer. Each matcher returns the first
    /// device that fits or null, and a null device list always yields null.
    /// </summary>
    class DeviceDiscoveryUtil
    {
        /// <summary>
        /// API to Discover matching USB device from diagnositicData 
        /// </summary>
        /// <param name="diagnosticData"></param>
        /// <returns>Matched Device or NULL </returns>
        public Device DiscoverMatchingUsbDevice(DiagnosticsData diagnosticData)
        {
            LoggerUtil.LogEntry(' ');

            Device matchingDevice = null;

            List<Device> deviceList = null;

            String queuePortName = String.Empty;

            PrintQueue queueData = diagnosticData.PrintQueueData;

            // Get PortName from PnpDeviceInstanceId/Device-InstanceId
            queuePortName = PortUtil.GetPortNameFromPnpDeviceInstanceId(queueData.QueueName);

            // Only queues whose port name starts with "usb" (any case) are searched. Any other
            // port, or no port at all, returns null before the USB provider is created.
            if (String.IsNullOrEmpty(queuePortName) || (!queuePortName.ToLower().StartsWith("usb")))
            {
                return matchingDevice;
            }

            UsbDeviceProvider provider = new UsbDeviceProvider();

            // Discover list of USB device objects available on this machine
            deviceList = provider.GetDiscoveredPrintersList();

            if (deviceList == null)
            {
                matchingDevice = null;
                return matchingDevice;
            }


            foreach (Device dd in deviceList)
            {
                // This loop only logs and never picks a device. The real matching starts with the
                // next loop.
                if (dd.ModelName.Equals(queueData.QueueName) || dd.ModelName.Contains(queueData.QueueName))
                {
                    LoggerUtil.LogInfo("Device model name matches with print queue. ModelName=" + dd.ModelName + ", QueueName=" + queueData.QueueName);
                }
            }

            // Match by Model Name
            foreach (Device dd in deviceList)
            {
                // The order matters: full model name first, then the model number, then the Dxp
                // model number. The first hit in the earliest pass wins even if a later pass would
                // match a different device.
                if (CommonUtil.IsModelMatchingWithPrintQueueData(queueData, dd.ModelName))
                {
                    LoggerUtil.LogInfo("Device Model name matches with print queue. DxpModelName=" + queueData.DxpModelName + ", DriverName=" + queueData.DriverName + ", QueueName=" + queueData.QueueName);
                    return dd;
                }
            }

            // Match by extracted model number from Device Model name
            foreach (Device dd in deviceList)
            {
                // The model number is taken in capitals with special characters kept, so it is
                // compared in that form.
                String modelNumber = CommonUtil.ExtractModelNumber(dd.ModelName, excludeAlphaChars: false).ToUpper();
                if (CommonUtil.IsModelMatchingWithPrintQueueData(queueData, modelNumber))
                {
                    LoggerUtil.LogInfo("Device Model number matches with print queue. modelNumber=" + modelNumber + ", QueueName=" + queueData.QueueName);
                    return dd;
                }
            }

            // Match by extracted model number from Device Dxp Model name
            foreach (Device dd in deviceList)
            {
                if (CommonUtil.IsModelNumberMatchingWithDxpModelName(queueData, dd.ModelName))
                {
                    LoggerUtil.LogInfo("Dxp Model number matches with print queue. ModelName=" + dd.ModelName + ", QueueName=" + queueData.QueueName);
                    return dd;
                }
            }

            // The exit log is written only when no device matches. Every early return skips it.
            LoggerUtil.LogExit(' ');

            return matchingDevice;
        }

        /// <summary>
        /// API to find the matching device from give deviceList for given Mopria print queue (printer)
        /// </summary>
        /// <param name="queueData">Print queue</param>
        /// <param name="deviceList">List of Device detected</param>
        /// <returns>matching Device</returns>
        public Device TryMopriaQueueMatch(PrintQueue queueData, List<Device> deviceList)
        {
            LoggerUtil.LogEntry(' ');

            Device matchingDevice = null;

            if (deviceList == null)
            {
                return matchingDevice;
            }

            // Queue names of the form "Model [address]" carry the address in brackets. Without a
            // '[' this matcher cannot match.
            if (queueData.QueueName.Contains("["))
            {
                try
                {
                    string modelName = queueData.QueueName.Split('[')[0].Trim().ToLower();

                    // Splitting on both brackets puts the bracket content at index 1. If nothing
                    // follows '[', the index throws, and the catch below logs it and returns null.
                    string ipAddress = queueData.QueueName.Split('[', ']')[1].ToLower();

                    if (!String.IsNullOrWhiteSpace(modelName))
                    {
                        foreach (Device matchingCandidateDevice in deviceList)
                        {
                            string deviceFullName = matchingCandidateDevice.FullName.ToLower();

                            // Both the model and the address must appear in the device full name,
                            // compared in lower case.
                            if (deviceFullName.Contains(modelName) && deviceFullName.Contains(ipAddress))
                            {
                                LoggerUtil.LogInfo("Match Found: DeviceFullName=[" + matchingCandidateDevice.FullName + "] mopriaQueueName=" + queueData.QueueName);

                                return matchingCandidateDevice;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }

            LoggerUtil.LogExit("matchingDevice=" + matchingDevice);

            return matchingDevice;
        }

        /// <summary>
        /// API to find the matching device from give deviceList for given WSD queue data
        /// </summary>
        /// <param name="queueData">Print queue</param>
        /// <param name="deviceList">List of Device detected</param>
        /// <returns>matching Device</returns>
        public Device TryHardwareIDMatch(PrintQueue queueData, List<Device> deviceList)
        {
            LoggerUtil.LogEntry(' ');

            Device matchingDevice = null;

            if (deviceList == null)
            {
                return matchingDevice;
            }

            // The queue hardware id is looked up under every WSD printer port's registry key. A
            // null port list or null id list is treated as empty.
            List<String> wsdPrinterPorts = PrintUtil.GetWsdPrinterPortsList();

            // transform queue data hardwareId
            string queueData_wsdHardwareId = CommonUtil.GetHardwareId(queueData.QueueName).ToLower();

            string matchingContainerId = "";
            int matchCount = 0;

            foreach (string printerPort in wsdPrinterPorts ?? Enumerable.Empty<string>())
            {
                try
                {
                    // A failed read for one port is logged and skipped, so the other ports are
                    // still checked.
                    var hardwareIdArray = RegistryUtil.GetRegistryValueMultiString(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\" + printerPort, "HardwareID");

                    foreach (string hardwareId in hardwareIdArray ?? Enumerable.Empty<string>())
                    {
                        if (hardwareId.ToLower().Equals(queueData_wsdHardwareId))
                        {
                            matchCount++;
                            matchingContainerId = printerPort;
                            // The break stops after the first matching id within one port, so each
                            // port adds at most one to matchCount.
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LoggerUtil.LogException(ex);
                }
            }

            // Only an unambiguous hit is used. If two or more ports share the hardware id, no port
            // is trusted and the result is null. If none do, the result is also null.
            if (matchCount == 1)
            {
                // transform device data containerId, Extract IP address from WSD portContainerId and compare with device IP address
                String wsdPortContainerId = PortUtil.GetWsdPortContainerId(matchingContainerId).ToLower();
                foreach (Device dd in deviceList)
                {
                    // Substring test in lower case: the device container id must contain the
                    // port's WSD container id, not equal it.
                    if (dd.ContainerId.ToLower().Contains(wsdPortContainerId))
                    {
                        LoggerUtil.LogInfo("WSD container+HW Id matches with discovered device. wsdContainerId=" + wsdPortContainerId + " Device ContainerId=" + dd.ContainerId);

                        return dd;
                    }
                }
            }

            LoggerUtil.LogExit("matchingDevice=" + matchingDevice);

            return matchingDevice;
        }

        /// <summary>
        /// API to find the matching device from give deviceList for given WSD queue data
        /// </summary>
        /// <param name="queueData">Print queue</param>
        /// <param name="deviceList">List of Device detected</param>
        /// <returns>matching Device</returns>
        public Device TryPrintOfflineFixPortNameMatch(PrintQueue queueData, List<Device> deviceList)
        {
            LoggerUtil.LogEntry(' ');

            Device matchingDevice = null;

            if (deviceList == null)
            {
                return matchingDevice;
            }

            // The test is reversed from the other container id matchers: the fix port name must
            // contain the device container id.
            if (!string.IsNullOrWhiteSpace(queueData.PrinterOfflineFixPortName))
            {
                foreach (Device dd in deviceList)
                {
                    // Fallback for Shoebox. "\\IPADDRESS\ms_webservicesprint/service4" port (from PrintOfflineFix) is another variant of container Id "wsdcm://IPADDRESS/Host#20?uuid=25752c127f80484cbb0c99b7ea48ea86"
                    if (queueData.PrinterOfflineFixPortName.ToLower().Contains(dd.ContainerId.ToLower()))
                    {
                        LoggerUtil.LogInfo("PrinterOfflineFixPortName container Id matched with discovered device");
                        LoggerUtil.LogInfo("[" + queueData.PrinterOfflineFixPortName + "]<=>[" + dd.ContainerId + "]");
                        return dd;
                    }
                }
            }

            LoggerUtil.LogExit("matchingDevice=" + matchingDevice);

            return matchingDevice;
        }

        /// <summary>
        /// API to find the matching device from give deviceList for given WSD queue data
        /// </summary>
        /// <param name="queueData">Print queue</param>
        /// <param name="deviceList">List of Device detected</param>
        /// <returns>matching Device</returns>
        public Device TryFriendlyNameMatch(PrintQueue queueData, List<Device> deviceList)
        {
            LoggerUtil.LogEntry(' ');

            Device matchingDevice = null;

            if (deviceList == null)
            {
                return matchingDevice;
            }

            foreach (Device dd in deviceList)
            {
                // Whole-string match ignoring case. A partial friendly name does not match.
                if (dd.FullName.ToLower().Equals(queueData.QueueName.ToLower()))
                {
                    LoggerUtil.LogInfo("WSD model name matches with queue name. Friendly Name=" + dd.FullName);

                    return dd;
                }
            }

            LoggerUtil.LogExit("matchingDevice=" + matchingDevice);

            return matchingDevice;
        }

        /// <summary>
        /// API to find the matching device from give deviceList for given WSD queue data
        /// </summary>
        /// <param name="queueData">Print queue</param>
        /// <param name="deviceList">List of Device detected</param>
        /// <returns>matching Device</returns>
        public Device TryContainerIDMatch(PrintQueue queueData, List<Device> deviceList)
        {
            LoggerUtil.LogEntry(' ');

            Device matchingDevice = null;

            if (deviceList == null)
            {
                return matchingDevice;
            }

            // Only ports whose creation-time name contains "WSD" (any case) are parsed for a
            // container id. Other ports fall through to null.
            if (queueData.QueueCreationTimePortName.ToUpper().Contains("WSD"))
            {
                // transform queue data containerId
                string wsdContainerId = PortUtil.GetWsdPortContainerId(queueData.QueueCreationTimePortName);
                foreach (Device dd in deviceList)
                {
                    // transform device data containerId. Extract IP address from WSD portContainerId and compare with device IP address
                    if (dd.ContainerId.ToLower().Contains(wsdContainerId.ToLower()))
                    {
                        LoggerUtil.LogInfo("WSD container Id matches with discovered device. wsdContainerId=" + wsdContainerId + " Device ContainerId=" + dd.ContainerId);

                        return dd;
                    }
                }
            }

            LoggerUtil.LogExit("matchingDevice=" + matchingDevice);

            return matchingDevice;
        }

        /// <summary>
        /// API to Discover matching WSD device from diagnositicData
        /// </summary>
        /// <param name="diagnosticData">Diagnostics Data for given offline queue</param>
        /// <returns>Matched Device or NULL</returns>
        public Device DiscoverMatchingWsdDevice(DiagnosticsData diagnosticData)
        {
            LoggerUtil.LogEntry(' ');

            Device matchingDevice = null;

            List<Device> deviceList = null;

            // Works on a shallow copy of the queue data. Changes to the copy's own fields do not
            // reach diagnosticData, but objects it refers to are still shared.
            PrintQueue queueData = diagnosticData.PrintQueueData.ShallowCopy();

            WsdDeviceProvider provider = new WsdDeviceProvider(queueData);

            // Discover list of matching device objects available on this machine for given WSD queue
            if ((deviceList = provider.GetDiscoveredPrintersList()) == null)
            {
                return matchingDevice;
            }

            // Match WSD queue containerId with discovered device containerId and get matching device
            if ((matchingDevice = TryContainerIDMatch(queueData, deviceList)) != null)
            {
                return matchingDevice;
            }

            // If still not found, Match WSD queue friendly name with discovered device friendly name and get matching device
            if ((matchingDevice = TryFriendlyNameMatch(queueData, deviceList)) != null)
            {
                return matchingDevice;
            }

            // Try to find matching device with given PrinterOfflineFix port name
            if ((matchingDevice = TryPrintOfflineFixPortNameMatch(queueData, deviceList)) != null)
            {
                return matchingDevice;
            }

            // If still not found, Match WSD queue HardwareID with printerPort registry key HardwareID and get containerID from printerPort registry than match with discovered device containerID
            if ((matchingDevice = TryHardwareIDMatch(queueData, deviceList)) != null)
            {
                return matchingDevice;
            }

            // Mopria port match
            matchingDevice = TryMopriaQueueMatch(queueData, deviceList);

            LoggerUtil.LogExit(' ');

            return matchingDevice;
        }
    }
}
