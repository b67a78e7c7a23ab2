/*
 * Finds the name of an installed print queue that belongs to the printer with a given serial
 * number. It first looks up a container id, IP address and host name through WSD discovery, and
 * falls back to InstallDeviceUtil when WSD yields no container id. It then matches that container
 * id against the ContainerID of each queue's Plug and Play device in the registry. If that fails,
 * it matches the address against each queue's port and then tries USB device entries. Every step
 * logs and swallows its own exceptions, so callers get either a queue name or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Helpers
{
    /// <summary>
    /// Class containing methods for mapping the queue name based on Serial Number
    /// </summary>
    internal static class QueueNameMapHelper
    {
        /// <summary>
        /// Method for retrieving the WSD device matching with a provided Serial Number
        /// </summary>
        /// <param name="serialNum"> The SerialNumber to query for </param>
        /// <returns>The WSD device matched based on serial number </returns>
        internal static Device DiscoverWSDPrinterMatchingSerialNumber(string serialNum)
        {
            LoggerUtil.LogEntry();
            Device matchingPrinter = null;
            try
            {
                // The PrintQueue only carries the serial number into WsdDeviceProvider, and it
                // keeps the caller's casing because it is assigned before lowercasing.
                PrintQueue pq = new PrintQueue();
                pq.serialNumber = serialNum;
                // ToLower runs before the whitespace check, so a null serialNum throws here; the
                // catch below handles it and the method returns null.
                serialNum = serialNum.ToLower();
                if (!string.IsNullOrWhiteSpace(serialNum))
                {
                    WsdDeviceProvider wsdProvider = new WsdDeviceProvider(pq);
                    List<Device> iotDevices = wsdProvider.GetDiscoveredPrintersList();
                    // The match is a case-insensitive substring test, taking the first device in
                    // list order; for example, device serial "ABC123X" matches query "abc123".
                    if (iotDevices != null)
                    {
                        // check whether any of the iot device matching with the serill num
                        matchingPrinter =
                            iotDevices.FirstOrDefault(device => (!string.IsNullOrWhiteSpace(device.SerialNumber)
                                && device.SerialNumber.ToLower().Contains(serialNum)));
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed discovery is only logged, and the method still reaches the logging
                // below and returns whatever match was found, normally null.
                LoggerUtil.LogException(ex);
            }
            if (matchingPrinter != null)
            {
                LoggerUtil.LogInfo("detected WSD Device UUid=" + matchingPrinter.ContainerId +
                    ", serial num = " + matchingPrinter.SerialNumber);
            }
            else
            {
                LoggerUtil.LogInfo("No devcies Found");
            }
            LoggerUtil.LogExit();
            // Callers must handle null, which means that no discovered WSD device contains the
            // serial number.
            return matchingPrinter;
        }

        /// <summary>
        /// Method to get the printqueue name from its Serial Number
        /// </summary>
        /// <param name="serialNumber"> The serial number for querying the printer</param>
        /// <param name="matchingPrintQueue"> The fetched queue name</param>
        public static void RetrievePrintQueueNamefromSerialNumber(string serialNumber, out string matchingPrintQueue)
        {
            LoggerUtil.LogEntry();
            // The out value is set first, so every exit path, including the early return below,
            // leaves it null unless a match is found.
            matchingPrintQueue = null;
            string UUId = null; //uuid of the device from device discovery
            string ipAddress = null;
            string hostName = null;
            try
            {
                LoggerUtil.LogEntry("serialNumber=" + serialNumber);
                if (string.IsNullOrWhiteSpace(serialNumber))
                {
                    // Returning here from inside the try skips the final result and exit logging
                    // at the end of the method.
                    return; // pointless to continue if serial number is null
                }
                //try to get the UUId from WSD
                Device matchingWSDDevice = DiscoverWSDPrinterMatchingSerialNumber(serialNumber);
                if (matchingWSDDevice != null)
                {
                    UUId = matchingWSDDevice.ContainerId;
                    ipAddress = matchingWSDDevice.IpAddress;
                    hostName = matchingWSDDevice.HostName;
                    LoggerUtil.LogInfo("Serial Number Match found from WSD UUid =" + matchingWSDDevice.ContainerId +
                        ", Model name = " + matchingWSDDevice.ModelName
                        + ", ipAddress = " + ipAddress + ", hostName = " + hostName);
                }
                // It stays null when WSD supplied a container id; it is only filled by the
                // Function Discovery fallback.
                Dictionary<string, string> printerInfo = null;
                // if printer is not detected in WSD, use function discovery API
                if (string.IsNullOrWhiteSpace(UUId))
                {
                    // This path runs whenever WSD gave no container id, even if WSD gave an IP or
                    // host name; a non-null printerInfo then overwrites both of those values.
                    LoggerUtil.LogInfo("Using Function Discovery API for Serial Number Match");
                    InstallDeviceUtil installDeviceUtil = new InstallDeviceUtil(string.Empty);
                    printerInfo = installDeviceUtil.GetPrinterInfofromSerialNumber(serialNumber, 0);
                    if (printerInfo != null)
                    {
                        // A missing key makes the dictionary indexer throw, and the outer catch
                        // then returns null without trying the port or USB fallbacks.
                        UUId = printerInfo["UUId"];
                        ipAddress = printerInfo["ipAddress"];
                        // The host name comes from the printer name through CommonUtil, not from a
                        // separate host-name entry.
                        hostName = CommonUtil.ExtractHostNameFromModelName(printerInfo["printerName"]);
                    }
                    LoggerUtil.LogInfo("UUid from Function Discovery=" + UUId
                            + ", ipAddress = " + ipAddress + ", hostName = " + hostName);
                }
                if (!string.IsNullOrWhiteSpace(UUId))
                {
                    // The id is lowercased and cut to the text after its last colon so it can be
                    // substring-matched against registry ContainerIDs; for example, "x:y:abc"
                    // becomes "abc".
                    UUId = UUId.ToLower();
                    int lastIndex = UUId.LastIndexOf(':');
                    if (-1 != lastIndex)
                        UUId = UUId.Substring(lastIndex + 1);

                    List<string> installedPrintQueues = PrintScanDoctor.GetInstalledPrintQueues();
                    matchingPrintQueue = installedPrintQueues.FirstOrDefault(
                        queue =>
                        {
                            bool isMatchingQueue = false;
                            try
                            {
                                // Each queue's PnPData key gives a DeviceInstanceId, which points
                                // to the device's key under Enum, where its ContainerID is read.
                                string deviceContainerId = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\"
                                    + queue + @"\PnPData";
                                if (RegistryUtil.CheckRegistryKeyPathExists(
                                deviceContainerId))
                                {
                                    string deviceIdOfInstalledPrinterDriver = RegistryUtil
                                        .GetRegistryValue(deviceContainerId, "DeviceInstanceId");
                                    string WSDDevice = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\"
                                        + deviceIdOfInstalledPrinterDriver;
                                    if (RegistryUtil.CheckRegistryKeyPathExists(WSDDevice))
                                    {
                                        isMatchingQueue =
                                            RegistryUtil.GetRegistryValue(WSDDevice, "ContainerID").ToLower()
                                            .Contains(UUId);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // An error on one queue marks only that queue as non-matching, and
                                // FirstOrDefault goes on to the next queue.
                                isMatchingQueue = false;
                                LoggerUtil.LogError(ex.Message);
                            }
                            return isMatchingQueue;
                        });
                    // Port matching runs only when a container id was found but no queue's device
                    // carries it; when no container id exists, control goes straight to the USB
                    // check.
                    if (matchingPrintQueue == null)
                    {
                        LoggerUtil.LogInfo("Checking the match with device info IpAddress=" + ipAddress +
                            ", HostName" + hostName);
                        CheckHostNameOrIpMatchWithTcpPort(out matchingPrintQueue, serialNumber, ipAddress, hostName);
                    }
                }
                if (matchingPrintQueue == null)
                {
                    // The USB lookup runs whenever no queue was found, both when no container id
                    // existed and when port matching failed.
                    GetPrintQueueNamefromSerialNumberforUsbDevice(serialNumber, out matchingPrintQueue);
                }
            }
            catch (Exception ex)
            {
                // Any exception reaching here skips the remaining fallbacks and returns null.
                matchingPrintQueue = null;
                LoggerUtil.LogError(ex.Message);
            }
            LoggerUtil.LogInfo("Print Queue name Based on Serial Number= " + matchingPrintQueue);
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Needs an IP address or a host name; each one given is tested on its own below, so
        /// either alone can match the queue by port.
        /// </summary>
        private static void CheckHostNameOrIpMatchWithTcpPort(out string matchingPrintQueue, string serialNumber, string ipAddress,
        string hostName)
        {
            LoggerUtil.LogEntry("serialNumber=" + serialNumber + ", ipAddress=" + ipAddress
                + ", hostName=" + hostName);
            // The serial number alone is not enough to enter; at least one of the IP address or
            // host name must be present, even though the port test below also looks for the serial
            // number.
            if (string.IsNullOrEmpty(ipAddress) && string.IsNullOrEmpty(hostName))
            {
                matchingPrintQueue = null;
                return;
            }
            try
            {
                List<string> installedPrintQueues = PrintQueueHelper.GetInstalledPrintQueues();
                matchingPrintQueue = installedPrintQueues.FirstOrDefault(queue =>
                {
                    bool isMatchingQueue = false;
                    try
                    {
                        // The port name is read from the queue's own key under Printers.
                        string PortPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + queue;
                        if (RegistryUtil.CheckRegistryKeyPathExists(PortPath))
                        {
                            string port = RegistryUtil.GetRegistryValue(PortPath, "Port");
                            LoggerUtil.LogInfo("Read port info for queue=" + queue + ", port=" + port);
                            if (!string.IsNullOrEmpty(port))
                            {
                                if ((!string.IsNullOrEmpty(ipAddress) && port.Contains(ipAddress))
                                    || (!string.IsNullOrEmpty(hostName) && port.Contains(hostName))
                                    || port.Contains(serialNumber))
                                {
                                    isMatchingQueue = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        isMatchingQueue = false;
                        LoggerUtil.LogError(ex.Message);
                    }
                    return isMatchingQueue;
                });
                if (matchingPrintQueue == null)
                {
                    // This second pass runs only if no port matched directly, and it is called
                    // with the IP address even when only a host name was supplied.
                    List<string> ipList = XmlUtil.GetIPAddressesFromLEDM(ipAddress);
                    matchingPrintQueue = installedPrintQueues.FirstOrDefault(queue =>
                    {
                        bool isMatchingQueue = false;
                        try
                        {
                            string PortPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + queue;
                            if (RegistryUtil.CheckRegistryKeyPathExists(PortPath))
                            {
                                string port = RegistryUtil.GetRegistryValue(PortPath, "Port");
                                LoggerUtil.LogInfo("Read port info for queue=" + queue + ", port=" + port);
                                if (!string.IsNullOrEmpty(port))
                                {
                                    // ForEach does not stop early, but once any listed IP is found
                                    // in the port, the flag stays true.
                                    ipList.ForEach(ip =>
                                    {
                                        if (port.Contains(ip))
                                        {
                                            isMatchingQueue = true;
                                        }
                                    });
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            isMatchingQueue = false;
                            LoggerUtil.LogError(ex.Message);
                        }
                        return isMatchingQueue;
                    });
                }
            }
            catch (Exception ex)
            {
                // If the queue listing itself fails, no match is reported.
                matchingPrintQueue = null;
                LoggerUtil.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Finds a USB-attached queue: it looks for a USB Enum subkey whose name contains VID_03F0
        /// and that has a child key named exactly after the serial number, reads that child's
        /// ContainerID, then picks the first installed queue whose PnPData HardwareID mentions USB
        /// and whose device instance has a ContainerID containing that value.
        /// </summary>
        private static void GetPrintQueueNamefromSerialNumberforUsbDevice(string serialNumber, out string matchingPrintQueue)
        {
            LoggerUtil.LogEntry();
            try
            {
                string containerId = null;
                // The out value is assigned inside the try, and the catch assigns it again, so it
                // is set on every path.
                matchingPrintQueue = null;
                //find the container id correspoding to serial number from USB
                List<string> subKeys = RegistryUtil.GetRegistrySubKeys(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\USB\");
                if (subKeys != null && subKeys.Count > 0)
                {
                    // The filter is a case-sensitive substring test on the subkey names.
                    subKeys = subKeys.FindAll(hwid => hwid.Contains("VID_03F0"));
                    subKeys.ForEach(hwId =>
                    {
                        try
                        {
                            string path = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\USB\" + hwId + @"\" + serialNumber;
                            if (RegistryUtil.CheckRegistryKeyPathExists(path))
                            {
                                // If several matching subkeys hold the serial number, each later
                                // one overwrites containerId, so the last one read is used.
                                containerId = RegistryUtil.GetRegistryValue(path, "ContainerID");
                                LoggerUtil.LogInfo("Retrieved container Id from usb instance, containerId="
                                    + containerId);
                            }
                        }
                        catch (Exception ex)
                        {
                            LoggerUtil.LogError(ex.Message);
                        }
                    });
                }
                if (!string.IsNullOrEmpty(containerId))
                {
                    List<string> installedPrintQueues = PrintQueueHelper.GetInstalledPrintQueues();
                    matchingPrintQueue = installedPrintQueues.FirstOrDefault(
                        queue =>
                        {
                            bool isMatchingQueue = false;
                            try
                            {
                                string deviceContainerId = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\" + queue + @"\PnPData";
                                // Only queues whose hardware ID contains USB are compared, after
                                // upper-casing, so network queues that share the container id are
                                // skipped.
                                if (RegistryUtil.CheckRegistryKeyPathExists(deviceContainerId)
                                    && RegistryUtil.GetRegistryValue(deviceContainerId, "HardwareID").ToUpper().Contains("USB"))
                                {
                                    string deviceIdOfInstalledPrinterDriver = RegistryUtil.GetRegistryValue(deviceContainerId, "DeviceInstanceId");
                                    string usbDevice = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\" + deviceIdOfInstalledPrinterDriver;
                                    if (RegistryUtil.CheckRegistryKeyPathExists(usbDevice)
                                        && RegistryUtil.GetRegistryValue(usbDevice, "ContainerID").ToLower().Contains(containerId.ToLower()))
                                    {
                                        isMatchingQueue = true;
                                        LoggerUtil.LogInfo("Serial number matched with a usb device.");
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                isMatchingQueue = false;
                                LoggerUtil.LogError(ex.Message);
                            }
                            return isMatchingQueue;
                        });
                }
            }
            catch (Exception ex)
            {
                // Any failure, including in the subkey listing, ends with no queue name and is
                // only logged.
                matchingPrintQueue = null;
                LoggerUtil.LogError(ex.Message);
            }
            LoggerUtil.LogExit();
        }
    }
}
