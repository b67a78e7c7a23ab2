/*
 * Finds network printers with a WinRT DeviceWatcher over association endpoint services and gathers
 * those whose name contains "HP" into a static list that every instance shares.
 * GetDiscoveredPrintersList clears that list, blocks on DiscoverPrintersAsync and then logs each
 * collected device. DiscoverPrintersAsync starts the watcher, polls the static foundDevice flag
 * every 3 seconds and then stops the watcher. The Added handler normalizes each endpoint's address
 * and container id, merges repeats into the existing entry through IsDeviceDuplicateOrInvalid, and
 * sets foundDevice when an endpoint matches the print queue given to the constructor. Because the
 * list, the queue and the flag are static, constructing a new instance replaces the queue state
 * that any other instance sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;

namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    /// <summary>
    /// Device provider for WS-Discovery (WSD) devices
    /// WSD devices are those that support the web services-on-devices (WSD) protocol.
    /// These devices can be shared between computers that are in the same workgroup or domain.
    /// WSD devices are automatically discovered by using the Web Services Dynamic Discovery (WS-Discovery) protocol,
    /// and communication is conducted over the HTTP protocol.
    /// </summary>
    internal class WsdDeviceProvider
    {
        private List<DeviceWatcher> deviceWatchers;

        /// <summary>
        /// Stays null until the Added handler accepts a first device. GetDiscoveredPrintersList
        /// clears this same list and does not replace it, so a list returned by an earlier call is
        /// emptied by the next one.
        /// </summary>
        private static List<Device> deviceList = null;
        private static PrintQueue queueData = null;
        private static string queueContainerId = "";
        /// <summary>
        /// Set by the Added handler when an endpoint matches the queue. DiscoverPrintersAsync reads
        /// it to end polling early and then resets it.
        /// </summary>
        private static bool foundDevice = false;

        private TypedEventHandler<DeviceWatcher, DeviceInformation> handlerAdded;
        private TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> handlerUpdated;
        private TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> handlerRemoved;
        private TypedEventHandler<DeviceWatcher, Object> handlerEnumCompleted;
        private TypedEventHandler<DeviceWatcher, Object> handlerStopped;

        /// <summary>
        /// queueContainerId takes PrinterOfflineFixPortName when that value is not blank and
        /// QueueContainerId otherwise. With a null printQueue it keeps the value left by an earlier
        /// instance, which starts out empty.
        /// </summary>
        public WsdDeviceProvider(PrintQueue printQueue)
        {
            deviceWatchers = new List<DeviceWatcher>();
            queueData = printQueue;
            if (queueData != null)
            {
                queueContainerId = queueData.QueueContainerId;
                if (!string.IsNullOrWhiteSpace(queueData.PrinterOfflineFixPortName))
                {
                    queueContainerId = queueData.PrinterOfflineFixPortName;
                }
            }
        }

        /// <summary>
        /// Get a list of all discovered printers
        /// </summary>
        /// <returns>A list of all discovered printers</returns>
        internal List<Device> GetDiscoveredPrintersList()
        {
            LoggerUtil.LogEntry();
            // Clear previous list
            deviceList?.Clear();

            // Start discovery of WSD device(s)
            Task t = Task.Run(async () => await DiscoverPrintersAsync());

            // Wait until finishing the discovery
            t.Wait();
            // Built after the wait, so it shows the list as it stood when the watcher stopped. The
            // pre-increment numbers devices from 1, so two devices log as "# 1" and "# 2".
            var devicesString = "Detected WSD Printers:";
            int i = 0;
            foreach (var device in deviceList ?? Enumerable.Empty<Device>())
            {
                devicesString += string.Format("\r\n\t=====> Network Device # {0}\r\n", ++i);
                devicesString += string.Format("\t=====> ModelName = {0}\r\n", device.ModelName);
                devicesString += string.Format("\t=====> SerialNumber = {0}\r\n", device.SerialNumber);
                devicesString += string.Format("\t=====> IPAddress = {0}\r\n", device.IpAddress);
                devicesString += string.Format("\t=====> IP4Address = {0}\r\n", device.Ipv4Address);
                devicesString += string.Format("\t=====> IP6Address = {0}\r\n", device.Ipv6Address);
                devicesString += string.Format("\t=====> HostName = {0}\r\n", device.HostName);
                devicesString += string.Format("\t=====> MdnsHostName = {0}\r\n", device.MdnsHostName);
                devicesString += string.Format("\t=====> UUID = {0}\r\n", device.ContainerId);
            }

            LoggerUtil.LogMultiLineInfo(devicesString);
            LoggerUtil.LogExit();

            // Returns the shared static list itself, or null when no device was ever accepted.
            return deviceList;
        }

        internal async Task<List<Device>> DiscoverPrintersAsync()
        {
            LoggerUtil.LogEntry();
            var maxRetries = 5;
            StartWatcher();
            // The post-decrement runs the body five times, for maxRetries values 5, 4, 3, 2 and 1,
            // so the wait is at most 15 seconds. If a match arrives during the second delay, the
            // third check breaks after about 6 seconds.
            while (maxRetries-- > 0) //cycles every 3 seconds, stops at first found device.
            {
                if (foundDevice)
                    break;
                await Task.Delay(3 * 1000);
            }
            // Stops the watcher and detaches its handlers before the flag is reset, so a late
            // Added event cannot set the flag again for the next discovery.
            StopWatcher();
            foundDevice = false;
            LoggerUtil.LogExit();
            return deviceList;
        }

        /// <summary>
        /// Determines whether the specified device is either a duplicate or invalid for device discovery
        /// </summary>
        /// <param name="containerID">The device container ID</param>
        /// <param name="ipAddress">The device IP address</param>
        /// <param name="ipv4Address">The device IPv4 address</param>
        /// <param name="ipv6Address">The device IPv6 address</param>
        /// <param name="hostName">The device host name</param>
        /// <param name="mdnsHostName">The device mDNS host name</param>
        /// <returns>Indicates whether the specified device is either a duplicate or invalid for device discovery</returns>
        private bool IsDeviceDuplicateOrInvalid(string containerID, string ipAddress, string ipv4Address, string ipv6Address, string hostName, string mdnsHostName)
        {
            // A true result means the caller must not add a new entry. When the container id is
            // already listed, that entry is updated in place and true is returned.
            var output = false;

            // Device container ID cannot be NULL or empty
            if (string.IsNullOrEmpty(containerID))
            {
                output = true;
                return output;
            }

            // Container ids are compared case-insensitively. The first matching entry absorbs the
            // new addresses and names, and the loop stops there.
            foreach (var device in deviceList ?? Enumerable.Empty<Device>())
            {
                if (device.ContainerId.ToLower().Equals(containerID.ToLower()))
                {
                    if (string.IsNullOrEmpty(device.IpAddress))
                    {
                        device.IpAddress = ipAddress;
                    }

                    // If a device is already existing in the list, check each address
                    if (!string.IsNullOrEmpty(ipv6Address))
                    {
                        // The device is already existing in the list, check each address
                        device.IpAddress = ipv6Address;
                        // Any non-empty IPv6 address overwrites IpAddress. An entry first seen
                        // over IPv4 and then over IPv6 ends with IpAddress holding the IPv6 value
                        // and both family fields filled.
                        device.Ipv6Address = ipv6Address;
                    }

                    if (!string.IsNullOrEmpty(ipv4Address))
                    {
                        device.Ipv4Address = ipv4Address;
                    }

                    // Host name length won't be the same and choose the maximum length host name
                    if (!string.IsNullOrEmpty(hostName) && (hostName.Length > device.HostName.Length))
                    {
                        // The longer host name wins. A 6-character name is replaced by a
                        // 12-character one, but never the other way round.
                        device.HostName = hostName;
                    }

                    if (!string.IsNullOrEmpty(mdnsHostName) && !mdnsHostName.Equals(device.MdnsHostName))
                    {
                        device.MdnsHostName = mdnsHostName;
                    }

                    output = true;
                    break;
                }
            }

            // Applied after the list check, so a new device with an empty address is never added.
            if (string.IsNullOrEmpty(ipAddress))
            {
                output = true;
            }

            return output;
        }

        public void StartWatcher()
        {
            deviceWatchers.Clear();
            // The lambda contains no await, so it runs to completion on the thread that raises the
            // watcher's Added event.
            handlerAdded = async (watcher, deviceInfo) =>
            {
                // The name check is case-sensitive; endpoints without "HP" in their name are
                // ignored completely.
                if (deviceInfo.Name.Contains("HP"))
                {
                    try
                    {
                        // DeviceAddress is available here only because requestedProperties asks
                        // for it when the watcher is created. It is lowercased so later prefix and
                        // substring checks ignore case.
                        string currentDeviceIPAddress = CommonUtil.ReadDeviceInfoPropertyStringValue(deviceInfo, "System.Devices.Aep.DeviceAddress").ToLower();
                        string currentDeviceModelName = CommonUtil.ExtractModelNameAndHostName(deviceInfo.Name, out string currentDeviceHostName, out string currentMdnsHostName);
                        string currentDeviceContainerId = deviceInfo.Id.ToLower();
                        LoggerUtil.LogInfo("==>[" + deviceInfo.Name + "] [" + currentDeviceIPAddress + "] [" + currentDeviceHostName + "] [" + currentMdnsHostName + "] [" + currentDeviceModelName + "] [" + deviceInfo.Id + "]");
                        string currentDeviceIPv4Address = "";
                        string currentDeviceIPv6Address = "";

                        // Addresses that contain ":631" are cut down with TryGetSubstring between
                        // "://" and ":631", so the colon test below sees the host part.
                        if (currentDeviceIPAddress.Contains(":631"))
                        {
                            currentDeviceIPAddress = CommonUtil.TryGetSubstring(currentDeviceIPAddress, "://", ":631");
                        }

                        // Any colon left after that step marks an IPv6 address. A dotted address
                        // with no colon is stored as IPv4.
                        if (currentDeviceIPAddress.Contains(':'))
                        {
                            currentDeviceIPAddress = CommonUtil.GetFormattedIpv6Address(currentDeviceIPAddress);
                            // After formatting, addresses that do not start with "[fe80:" are
                            // passed to XmlUtil.GetIpV6LinkLocalAddress, and the result is what
                            // gets stored as the IPv6 address.
                            if (!currentDeviceIPAddress.ToLower().StartsWith("[fe80:"))
                            {
                                currentDeviceIPAddress = XmlUtil.GetIpV6LinkLocalAddress(currentDeviceIPAddress);
                            }
                            currentDeviceIPv6Address = currentDeviceIPAddress;
                        }
                        else
                        {
                            currentDeviceIPv4Address = currentDeviceIPAddress;
                        }

                        // For ids that contain '#', only the part after the first '#' is kept,
                        // with "urn:" and "uuid:" removed. This lets the id be compared with
                        // queueContainerId below.
                        if (currentDeviceContainerId.Contains('#'))
                        {
                            try
                            {
                                currentDeviceContainerId = currentDeviceContainerId.Split('#')[1];
                                currentDeviceContainerId = currentDeviceContainerId.Replace("urn:", "");
                                currentDeviceContainerId = currentDeviceContainerId.Replace("uuid:", "");
                            }
                            catch (Exception)
                            {
                            }
                        }

                        if (!(IsDeviceDuplicateOrInvalid(currentDeviceContainerId, currentDeviceIPAddress, currentDeviceIPv4Address, currentDeviceIPv6Address, currentDeviceHostName, currentMdnsHostName)))
                        {
                            // The list is created lazily, so it exists only after a first device
                            // is accepted.
                            deviceList = deviceList ?? new List<Device>();
                            deviceList.Add(
                                 new Device
                                 {
                                     ContainerId = currentDeviceContainerId,
                                     FullName = deviceInfo.Name,
                                     ModelName = currentDeviceModelName,
                                     IpAddress = currentDeviceIPAddress,
                                     Ipv4Address = currentDeviceIPv4Address,
                                     Ipv6Address = currentDeviceIPv6Address,
                                     HostName = currentDeviceHostName,
                                     MdnsHostName = currentMdnsHostName,
                                     ConnectionType = DeviceConnectionType.Network,
                                 }
                                );
                        }

                        // Check whether the queue's container id or queue name matches this printer's container id or host name
                        if (queueData != null && !string.IsNullOrWhiteSpace(currentDeviceIPv6Address) && !string.IsNullOrWhiteSpace((currentDeviceHostName)))
                        {
                            // Both tests ignore case, because the container id was lowercased
                            // earlier. A match needs a non-blank IPv6 address and host name, and
                            // then either the queue id containing the container id or the queue
                            // name containing the host name.
                            if (queueContainerId.ToLower().Contains(currentDeviceContainerId) || queueData.QueueName.ToLower().Contains(currentDeviceHostName.ToLower()))
                            {
                                LoggerUtil.LogInfo("=====> Found a device [" + deviceInfo.Name + "] [" + currentDeviceHostName + "] [" + currentDeviceIPAddress + "] online.");
                                foundDevice = true;
                            }
                        }
                    }
                    catch (Exception exx)
                    {
                        LoggerUtil.LogException(exx);
                    }
                }
                return;
            };

            handlerUpdated = async (watcher, deviceInfoUpdate) =>
            {
                return;
            };

            handlerRemoved = async (watcher, deviceInfoUpdate) =>
            {
                return;
            };

            handlerEnumCompleted = async (watcher, obj) =>
            {
                return;
            };

            handlerStopped = async (watcher, obj) =>
            {
                return;
            };

            // The empty filter lets every association endpoint service through, and the HP name
            // check in the Added handler does the filtering instead.
            var deviceWatcher = DeviceInformation.CreateWatcher(aqsFilter: string.Empty, additionalProperties: requestedProperties, DeviceInformationKind.AssociationEndpointService);

            deviceWatchers.Add(deviceWatcher);

            deviceWatcher.Added += handlerAdded;
            deviceWatcher.Updated += handlerUpdated;
            deviceWatcher.Removed += handlerRemoved;
            deviceWatcher.EnumerationCompleted += handlerEnumCompleted;
            deviceWatcher.Stopped += handlerStopped;
            // Handlers are attached before Start, so the Added handler receives the first
            // enumerated endpoints.
            deviceWatcher.Start();
        }

        public void StopWatcher()
        {
            foreach (DeviceWatcher dw in deviceWatchers)
            {
                dw.Added -= handlerAdded;
                dw.Updated -= handlerUpdated;
                dw.Removed -= handlerRemoved;
                dw.EnumerationCompleted -= handlerEnumCompleted;
                // Stop is called only in the Started or EnumerationCompleted state, because WinRT
                // throws if a watcher in any other state is stopped.
                if ((DeviceWatcherStatus.Started == dw.Status || DeviceWatcherStatus.EnumerationCompleted == dw.Status))
                {
                    dw.Stop();
                }
            }
        }

        /// <summary>
        /// These property keys are requested for every endpoint the watcher reports. Only
        /// DeviceAddress is read by the code shown here.
        /// </summary>
        string[] requestedProperties = {
            "System.Devices.Aep.DeviceAddress",
            "System.Devices.Aep.Category",
            "System.Devices.Aep.ContainerId",
            "System.Devices.Aep.Manufacturer",
            "System.Devices.Aep.ModelName",
            "System.Devices.Aep.IsConnected"
        };
    }

}
