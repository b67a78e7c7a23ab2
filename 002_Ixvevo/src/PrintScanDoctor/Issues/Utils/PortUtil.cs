/*
 * Resolves and repairs the port of a print queue, mostly by reading Windows registry keys under
 * Enum\SWD and the Standard TCP/IP Port monitor. A WSD port leads to a container id read from its
 * PRINTENUM key, and that id is then used to look up the friendly name and the location text that
 * yields the IP address; a TCP/IP port reads its HostName value directly. Reachability is decided
 * by USB device discovery or by a ping. For an offline printer, CreateAndAssignPort picks an
 * address form, creates a TCP/IP port if none of that name exists, points the queue at it, and
 * records each step on the issue and in diagnosticsData.finalPrintQueueData. Most readers catch
 * exceptions, log them and return an empty string rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Enums;


namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    internal static class PortUtil
    {
        /// <summary>
        /// Holds the three name prefixes that GetIpOrHostNameForCreatePort puts on the ports it
        /// builds: IPH_ for a host name, IP6_ for an IPv6 address and IP4_ for an IPv4 address.
        /// </summary>
        static string[] portPrefixes = new string[] { "IPH_", "IP6_","IP4_" };

        /// <summary>
        /// Reads the device instance id of the print queue and finds the Port name.
        /// </summary>
        /// <param name="strPrinterName"></param>
        /// <returns></returns>
        internal static string GetPortNameFromPnpDeviceInstanceId(string strPrinterName)
        {
            LoggerUtil.LogEntry("strPrinterName=" + strPrinterName);
            string portName = string.Empty;
            // Empty names and standard OS queues return an empty port name before any device
            // lookup is made.
            if (string.IsNullOrEmpty(strPrinterName) || Helpers.PrintQueueHelper.IsStandardOSPrintQueue(strPrinterName) == true)
            {
                LoggerUtil.LogInfo("Skipping standard or empty Print queue name. [" + strPrinterName + "]");
                return portName;
            }
            try
            {
                string deviceInstanceId = CommonUtil.GetDeviceInstanceId(strPrinterName);
                LoggerUtil.LogInfo("Fetch Device Instance Id, deviceInstanceId=" + deviceInstanceId);
                if (!string.IsNullOrEmpty(deviceInstanceId))
                {
                    // The lowercase check makes the USB test case-insensitive, so "USB" and "usb"
                    // ids take the same branch.
                    if (deviceInstanceId.ToLower().StartsWith("usb"))
                    {
                        // A USB id is split on '&' and the fourth piece is taken; for an id such
                        // as "usb\a&b&c&d" the pieces are "usb\a", "b", "c" and "d", giving "d".
                        // With fewer than four pieces the index throws, and the catch below
                        // returns an empty name.
                        portName = deviceInstanceId.Split('&')[3];
                    }
                    else
                    {
                        // Any other id is split on backslashes and the third segment is taken, so
                        // "X\Y\Z" gives "Z"; ids with fewer segments end in the catch.
                        portName = deviceInstanceId.Split('\\')[2];
                    }
                }
            }
            catch (Exception e)
            {
                portName = string.Empty;
                LoggerUtil.LogException(e);
            }
            LoggerUtil.LogExit("portName=" + portName);

            return portName;
        }


        /// <summary>
        /// Check if the Printer is reachable or not. 
        /// USB printers are looked up among the connected devices, network printers are pinged.
        /// </summary>		
        internal static bool CheckPrinterConnection(DiagnosticsData diagnosticData)
        {
            LoggerUtil.LogEntry();
            bool deviceReachable = false;
            // Roam queues count as reachable at once, without a USB lookup or a ping.
            if (diagnosticData.PrintQueueData.IsRoamQueue)
            {
                deviceReachable = true;
                return deviceReachable;
            }
            // PortName must be non-null here, because ToLower is called on it directly.
            if (diagnosticData.PrintQueueData.PortName.ToLower().StartsWith("usb"))
            {
                DeviceDiscoveryUtil deviceDisUtil = new DeviceDiscoveryUtil();
                // The USB branch is reachable only if discovery returns a matching device, that
                // is, any non-null result.
                if (deviceDisUtil.DiscoverMatchingUsbDevice(diagnosticData) != null)
                {
                    deviceReachable = true;
                }
            }
            else
            {
                //For IPv4-TCP/IP, IP4-Wsd, IPH,  
                LoggerUtil.LogInfo("Pinging the device. IpAddress=" + diagnosticData.PrintQueueData.IpAddress);
                if (HttpUtil.Ping(diagnosticData.PrintQueueData.IpAddress))
                {
                    deviceReachable = true;
                }
            }

            LoggerUtil.LogInfo(string.Format("Method Exit. deviceReachable={0}", deviceReachable));
            return deviceReachable;
        }

        /// <summary>
        /// Chooses the port that the queue should match, in a fixed priority: the roam queue port
        /// first, then the offline-fix port when both its name and IP are non-blank, then the
        /// creation-time port name, but only if that name starts with "usb" or "wsd-" in any case.
        /// Any other creation-time name, or an empty one, leaves the result empty.
        /// </summary>
        internal static string FindMatchingPrinterPort(DiagnosticsData diagnosticData)
        {
            string matchingPortName = string.Empty;
            Shared.PrintQueue diagnosticQueueData = diagnosticData.PrintQueueData.ShallowCopy();
            LoggerUtil.LogEntry();

            if (diagnosticQueueData.IsRoamQueue)
            {
                matchingPortName = diagnosticQueueData.RoamQueuePortName;
            }
            else if (!string.IsNullOrWhiteSpace(diagnosticQueueData.PrinterOfflineFixPortName) && !string.IsNullOrWhiteSpace(diagnosticQueueData.PrinterOfflineFixPortIPAddress))
            {
                matchingPortName = diagnosticQueueData.PrinterOfflineFixPortName;
                diagnosticQueueData.IpAddress = diagnosticQueueData.PrinterOfflineFixPortIPAddress;
            }
            else
            {
                string queueCreationPortName = diagnosticQueueData.QueueCreationTimePortName;
                LoggerUtil.LogInfo("QueueCreationTimePortName=" + queueCreationPortName);
                if (!string.IsNullOrEmpty(queueCreationPortName))
                {
                    if (queueCreationPortName.ToLower().StartsWith("usb"))
                    {
                        matchingPortName = queueCreationPortName;
                    }
                    else if (queueCreationPortName.ToLower().StartsWith("wsd-"))
                    {
                        matchingPortName = queueCreationPortName;

                        // The WSD address is read from the registry again only when no IP is known
                        // or the matched port differs from the current PortName, ignoring case.
                        if (string.IsNullOrEmpty(diagnosticQueueData.IpAddress) || matchingPortName.ToLower().Equals(diagnosticQueueData.PortName.ToLower()) == false)
                        {
                            diagnosticQueueData.IpAddress = ReadWsdPortIPAddress(matchingPortName);
                        }
                    }
                }
            }

            LoggerUtil.LogExit("matchingPortName = " + matchingPortName + ", IP Address = " + diagnosticQueueData.IpAddress);
            return matchingPortName;
        }

        internal static string TryReadContainerIdFriendlyName(string containerIdRegPath, bool excludeHostName = true)
        {
            LoggerUtil.LogEntry("containerIdRegPath = [" + containerIdRegPath + "]");
            string friendlyName = string.Empty;
            // An empty path returns an empty name without touching the registry.
            if (string.IsNullOrEmpty(containerIdRegPath)) { return friendlyName; }
            try
            {
                friendlyName = RegistryUtil.GetRegistryValue(containerIdRegPath, "FriendlyName");

                //Remove the host name if any.
                if (excludeHostName == true && !string.IsNullOrEmpty(friendlyName))
                {
                    // With parentheses, the text inside the first pair is kept: "A (B)" splits
                    // into "A ", "B" and "", so "B" is returned. With square brackets, the text
                    // before the bracket is kept: "A [B]" gives "A". A name with neither is
                    // returned unchanged.
                    if (friendlyName.Contains("("))
                    {
                        char[] delimiters = { '(', ')' };
                        friendlyName = friendlyName.Split(delimiters)[1].Trim();
                    }
                    else if (friendlyName.Contains("["))
                    {
                        char[] delimiters = { '[', ']' };
                        friendlyName = friendlyName.Split(delimiters)[0].Trim();
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogEntry("friendlyName = [" + friendlyName + "]");

            return friendlyName;
        }

        /// <summary>
        /// Tries three registry locations in order and returns the first non-blank friendly name.
        /// The IPP lookup is returned as read, so the result can be empty when none of the three
        /// keys yields a name.
        /// </summary>
        internal static string GetContainerIdFriendlyName(string containerID, bool excludeHostName)
        {
            string friendlyName = string.Empty;

            //a. HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:uuid:<ContainerId>
            friendlyName = TryReadContainerIdFriendlyName("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\DAFWSDProvider\\urn:uuid:" + containerID, excludeHostName);
            if (!string.IsNullOrWhiteSpace(friendlyName)) { return friendlyName; }

            //b. For IPv6 WSD Provider printers containerId will be updated with container id. 
            //   For such printers friendly name can't be read using method (a). 
            //   Such printer registries would be present at HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:<ContainerId>
            friendlyName = TryReadContainerIdFriendlyName("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\DAFWSDProvider\\urn:" + containerID, excludeHostName);
            if (!string.IsNullOrWhiteSpace(friendlyName)) { return friendlyName; }

            //c. HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\IPP\<ContainerId>
            friendlyName = TryReadContainerIdFriendlyName("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\IPP\\" + containerID, excludeHostName);

            return friendlyName;
        }

        /// <summary>
        /// Reads PrinterName from the registry
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <returns></returns>
        internal static string ReadWsdPortFriendlyName(string portName, bool excludeHostName = true)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            string friendlyName = string.Empty;
            // The "WSD-" prefix test is case-sensitive, so a port named "wsd-..." gets an empty
            // name.
            if (string.IsNullOrEmpty(portName) || !portName.StartsWith("WSD-")) { return friendlyName; }

            string containerID = GetWsdPortContainerId(portName);

            if (string.IsNullOrEmpty(containerID)) { return friendlyName; }

            //a. Find the friendly name.
            friendlyName = GetContainerIdFriendlyName(containerID, excludeHostName);

            LoggerUtil.LogExit("friendlyName=" + friendlyName);
            return friendlyName;
        }

        /// <summary>
        /// Reads PrinterName from the registry
        /// </summary>
        /// <param name="containerID">containerID</param>
        /// <returns></returns>
        internal static string ReadContainerIdFriendlyName(string containerID, bool excludeHostName = true)
        {
            LoggerUtil.LogEntry("ContainerID=" + containerID);
            string friendlyName = string.Empty;
            if (string.IsNullOrEmpty(containerID)) { return friendlyName; }

            //a. Find the friendly name.
            friendlyName = GetContainerIdFriendlyName(containerID, excludeHostName);

            LoggerUtil.LogExit("friendlyName=" + friendlyName);
            return friendlyName;
        }


        /// <summary>
        /// Gets the WSD port container id.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <returns></returns>
        internal static string GetWsdPortContainerId(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            string containerID = string.Empty;
            // Only names starting with "WSD-", case-sensitive, have a PRINTENUM entry read.
            if (string.IsNullOrEmpty(portName) || !portName.StartsWith("WSD-")) { return containerID; }

            //HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\<PORT-NAME>
            try
            {
                containerID = RegistryUtil.GetRegistryValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\PRINTENUM\\" + portName, "ContainerID");
                char[] containerIdDelimiters = { '{', '}' };
                // The stored value is wrapped in braces, and index 1 keeps the text between them:
                // "{abc}" splits into "", "abc" and "", giving "abc". A value without braces
                // splits into one piece, so the index throws and the catch returns an empty id.
                containerID = containerID.Split(containerIdDelimiters)[1];
            }
            catch (Exception ex)
            {
                containerID = string.Empty;
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit("containerID=" + containerID);
            return containerID;
        }


        /// <summary>
        /// Reads the port ip address.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <returns></returns>
        internal static string ReadPrinterPortIpAddress(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            string ipAddress = string.Empty;
            // Any name that contains "usb" in any case is skipped and gets an empty address.
            if (!string.IsNullOrEmpty(portName) && !portName.ToLower().Contains("usb"))
            {
                //For IPV6 WSD printers the Location information will avaialble. 
                if (portName.StartsWith("WSD-")) { ipAddress = ReadWsdPortIPAddress(portName); }
                else if (IsTcpIpPrinterPort(portName))
                {
                    // TCP/IP ports return straight from ReadTcpIpPortIpAddress, which does its own
                    // logging.
                    return ReadTcpIpPortIpAddress(portName);
                }
            }
            LoggerUtil.LogExit("ipAddress=" + ipAddress);

            return ipAddress;
        }



        /// <summary>
        /// Reads the port ip address.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <returns></returns>
        internal static string ReadTcpIpPortIpAddress(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            string ipAddress = string.Empty;


            try
            {
                ipAddress = RegistryUtil.GetRegistryValue("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Monitors\\Standard TCP/IP Port\\Ports\\" + portName, "HostName");

                // A colon marks the HostName as IPv6, and such a value is passed through
                // CommonUtil.GetFormattedIpv6Address; IPv4 addresses and host names are returned
                // as stored.
                if (ipAddress.Contains(':'))
                {
                    ipAddress = CommonUtil.GetFormattedIpv6Address(ipAddress);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit("ipAddress=" + ipAddress);

            return ipAddress;
        }
        


        /// <summary>
        /// Reads the WSD port IP address.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <returns></returns>
        internal static string ReadWsdPortIPAddress(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);

            string ipAddress = string.Empty;
            //a. Derive the container id
            string containerID = GetWsdPortContainerId(portName);
            if (string.IsNullOrEmpty(containerID)) { return ipAddress; }

            //b. HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:uuid:<ContainerID>
            string containerRegistryPath = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\DAFWSDProvider\\urn:uuid:" + containerID;
            try
            {
                string locationInformation = RegistryUtil.GetRegistryValue(containerRegistryPath, "LocationInformation");
                // A '[' in the location text is taken as a bracketed IPv6 address, and the whole
                // text is handed to the formatter.
                if (locationInformation.Contains("[")) 
                {
                    ipAddress = CommonUtil.GetFormattedIpv6Address(locationInformation);
                }
                else
                {
                    //SSCP/IPv4:<DEVICE_IP>/device?UUID=2b06c2ca-0df0-44f6-8d71-3c0cb1835156
                    char[] delimiters = { '/', ':' };
                    ipAddress = locationInformation.Split(delimiters)[3];
                }
                
            }
            catch (Exception ex)
            {
                ipAddress = string.Empty;
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit("ipAddress=" + ipAddress);

            return ipAddress;
        }


        /// <summary>
        /// Determines whether the PortName is TCP/IP printer port.
        /// </summary>
        /// <param name="portName">Name of the port.</param>
        /// <returns>
        ///   <c>true</c> if [is TCP ip printer port] [the specified port name]; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsTcpIpPrinterPort(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);
            bool isTcpIpPort = false;

            //Known Windows ports list.
            if (string.IsNullOrEmpty(portName) || portName.ToLower().Contains("usb") || portName.ToLower().StartsWith("wsd-")) { return isTcpIpPort; }

            List<string> tcpIpPorts = PrintUtil.GetTcpIpPrinterPortsList();
            if (tcpIpPorts != null)
            {
                foreach (string item in tcpIpPorts)
                {
                    // The match is exact and case-sensitive; a null list or null entries simply
                    // give false.
                    if (item != null && item.Equals(portName))
                    {
                        isTcpIpPort = true;
                        break;
                    }
                }
            }

            LoggerUtil.LogExit(string.Format("isTcpIpPort={0}", isTcpIpPort));

            return isTcpIpPort;
        }


        /// <summary>
        /// Create Port
        /// </summary>
        internal static string GetIpOrHostNameForCreatePort(DiagnosticsData diagnosticsData, string modelName, out string PortName)
        {
            LoggerUtil.LogEntry("modelName=" + modelName);
            string deviceIpAddress = diagnosticsData.RealDeviceData.IpAddress;
            string deviceHostName = diagnosticsData.RealDeviceData.HostName;

            // deviceIpAddress must be non-null, since Contains is called on it before any check.
            if (deviceIpAddress.Contains(":"))
            {
                PortName = "IP6_" + diagnosticsData.RealDeviceData.ContainerId;
                return deviceIpAddress;
            }

            string ipv6LLA = XmlUtil.GetIpV6LinkLocalAddress(deviceIpAddress);
            if (!string.IsNullOrEmpty(ipv6LLA) && HttpUtil.Ping(ipv6LLA, 2))
            {
                PortName = "IP6_" + diagnosticsData.RealDeviceData.ContainerId;
                return ipv6LLA;
            }

            if (HttpUtil.Ping(deviceHostName, 3))
            {
                PortName = "IPH_" + diagnosticsData.RealDeviceData.ContainerId;
                return deviceHostName;
            }

            // Only the IPv4 fallback puts the address into the name, so the same device at a new
            // IPv4 address gets a different port name.
            PortName = "IP4_" + diagnosticsData.RealDeviceData.ContainerId + "_" + deviceIpAddress;
            LoggerUtil.LogExit("deviceIpAddress=" + deviceIpAddress); 
            return deviceIpAddress;
        }


        /// <summary>
        /// Takes the device that was found, creates its TCP/IP port if needed and assigns it to the
        /// queue. The return value is the outcome of the assignment, or true when the queue already
        /// uses that port; it does not reflect whether port creation succeeded.
        /// </summary>
        internal static bool CreateAndAssignPort(Issue issue, Shared.Device device, DiagnosticsData diagnosticsData)
        {
            LoggerUtil.LogEntry();
            bool portsetSuccess = false;
            // The device data must be updated first, because GetIpOrHostNameForCreatePort reads
            // diagnosticsData.RealDeviceData.
            diagnosticsData.UpdateDeviceData(device);
            string actionMessage = Messages.ActionMessages[FixActionId.CheckDeviceOnline] + " (Result: Found device [" + device.FullName + "] with IP [" + device.IpAddress + "]";
            issue.UpdateFixResultInfo(true, DetectedProblemId.PrinterStateOffline, FixActionId.CheckDeviceOnline, actionMessage); //Issue 10616
            issue.UpdateFixResultInfo(device.IpAddress);
            string ipOrHostName, newPortName;
            ipOrHostName = GetIpOrHostNameForCreatePort(diagnosticsData, device.FullName, out newPortName);
            LoggerUtil.LogInfo("ipOrHostName=" + ipOrHostName + ", newPortName=" + newPortName);

            // An existing port of the same name is reused as is. The offline-fix name and address
            // are recorded only when a port is created in this call.
            if (!PrintUtil.CheckPortExists(newPortName))
            {
                bool isCreatePortSucceed = PrintUtil.CreateTcpIpPort(newPortName, ipOrHostName);
                string createNewPortResultInfo = ">>Created " + newPortName;
                createNewPortResultInfo = createNewPortResultInfo.Replace('.', '-');
                issue.UpdateFixResultInfo(isCreatePortSucceed, DetectedProblemId.PrinterStateOffline, FixActionId.CreateTcpIpPort, createNewPortResultInfo);

                diagnosticsData.finalPrintQueueData.PrinterOfflineFixPortName = newPortName;
                diagnosticsData.finalPrintQueueData.PrinterOfflineFixPortIPAddress = ipOrHostName;
            }

            // The port is reassigned only when it differs from the current port, ignoring case;
            // when they match, the queue is already on it and the method returns true.
            portsetSuccess = newPortName.ToLower().Equals(diagnosticsData.PrintQueueData.PortName.ToLower());
            if (!portsetSuccess)
            {
                portsetSuccess = SetPrinterPort(diagnosticsData.PrintQueueData, newPortName);
                // The text shows the old and the new port as ">>old>>new", with dots replaced as
                // above.
                string resultinfo = ">>" + diagnosticsData.PrintQueueData.PortName + ">>" + newPortName;
                resultinfo = resultinfo.Replace('.', '-');
                issue.UpdateFixResultInfo(portsetSuccess, DetectedProblemId.PrinterStateOffline, FixActionId.AssignNewPrinterPort, resultinfo);

                // The final queue data takes the new port and the device IP whether or not the
                // assignment succeeded.
                diagnosticsData.finalPrintQueueData.PortName = newPortName;
                diagnosticsData.finalPrintQueueData.IpAddress = device.IpAddress;

                //For IPv6 printer.
                if (newPortName.StartsWith("IP6_"))
                {
                    //FYI: For IPv6 printers, we need to add corresponding static route entry to the Routing table.
                    bool addRouteEntrySuccessful = CommonUtil.CheckAndAddIpv6DetailsToRoutingTable(issue, ipOrHostName, diagnosticsData);


                    diagnosticsData.finalPrintQueueData.pingStatus = true.ToString();//Issue 11721

                    if (!addRouteEntrySuccessful)
                    {
                        // A failed route entry marks the record as DevOnlyRecord, while pingStatus
                        // stays "True".
                        diagnosticsData.DevOnlyRecord = true;
                    }
                }
            }
            LoggerUtil.LogExit();
            return portsetSuccess;
        }


        /// <summary>
        /// Returns false when either name is blank, and true without calling PrintUtil when the
        /// queue already has the port, ignoring case. Only a real change reaches
        /// PrintUtil.SetPrinterPort.
        /// </summary>
        internal static bool SetPrinterPort(Shared.PrintQueue queueData, string portName)
        {
            LoggerUtil.LogEntry("[Portname =" + portName + "]");
            bool portsetSuccess = false;
            if (string.IsNullOrWhiteSpace(queueData.PortName) || string.IsNullOrWhiteSpace(portName))
            {
                return portsetSuccess;
            }

            if (portName.Equals(queueData.PortName, StringComparison.OrdinalIgnoreCase))
            {
                portsetSuccess = true;
                return portsetSuccess;
            }

            portsetSuccess = PrintUtil.SetPrinterPort(queueData.QueueName, portName);
            LoggerUtil.LogExit(string.Format("[result ={0}]", portsetSuccess));
            return portsetSuccess;
        }

        /// <summary>
        /// Both outputs stay null unless the input contains "fe80::" in any case, that is, an IPv6
        /// link-local address. The address is returned with its brackets trimmed, so "[fe80::1]"
        /// gives "fe80::1". The MAC address is read through LEDM and formatted only when that read
        /// returns text; if an exception occurs, the MAC address is reset to null.
        /// </summary>
        internal static void GetIPV6AddressAndMacAddress(string ipOrHostName, out string ipv6Address, out string fomattedMacAddress)
        {
            LoggerUtil.LogEntry("ipOrHostName=" + ipOrHostName);
            fomattedMacAddress = null;
            ipv6Address = null;
            try
            {
                if (!string.IsNullOrEmpty(ipOrHostName) && ipOrHostName.ToLower().Contains("fe80::"))//134420 : Only for IPv6 address
                {
                    string macAddress = XmlUtil.GetMACAddressFromLedm(ipOrHostName);
                    ipv6Address = ipOrHostName.Trim(new char[] { '[', ']' });
                    if (!string.IsNullOrEmpty(macAddress))
                    {
                        fomattedMacAddress = CommonUtil.FormatMacAddress(macAddress);
                        LoggerUtil.LogInfo("Adding ipv6 address to routing table , ipV6Address=" + ipv6Address + ", MacAddress=" + fomattedMacAddress);
                    }
                }

            }
            catch (Exception ex)
            {
                fomattedMacAddress = null;
                LoggerUtil.LogException(ex);
            }
        }
    }
}
