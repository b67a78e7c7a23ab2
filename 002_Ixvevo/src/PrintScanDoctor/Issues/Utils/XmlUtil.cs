/*
 * Fetches XML documents from a device over HTTPS and pulls out its model name, serial number, MAC
 * address and IP addresses. The single-value readers first check HttpUtil.IsLedmUriSupported for
 * the product configuration path, then parse the response with LINQ to XML using the namespace
 * prefixes held in the constants. IP discovery walks the adapter list and turns qualifying
 * adapters into resource paths via ParseResourceUri. It reads each adapter's protocol page and
 * falls back to active profiles only when no address was found at all. Network and parse failures
 * are caught and logged, so callers get empty strings or null lists instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using static Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    class XmlUtil
    {

        /// <summary>
        /// Namespace prefixes in the {uri} form that LINQ to XML accepts, so dd + "Name" converts
        /// directly to an XName; dd is used for shared dictionary elements, io for adapter and
        /// protocol elements, and map for resource links.
        /// </summary>
        private const string dd = "{http://www.hp.com/schemas/imaging/con/dictionaries/1.0/}";
        private const string io = "{http://www.hp.com/schemas/imaging/con/ledm/iomgmt/2008/11/30}";
        private const string map = "{http://www.hp.com/schemas/imaging/con/ledm/resourcemap/2009/01/27}";
        /// <summary>
        /// Suffixes joined into element names at runtime, so IPv4 yields IPv4Addresses, IPv4Address
        /// and IPv4Network; the remaining constants are compared against adapter hardware names and
        /// port types in ParseResourceUri.
        /// </summary>
        private const string ipv4 = "IPv4";
        private const string ipv6 = "IPv6";
        private const string eth0 = "eth0";
        private const string wifi0 = "wifi0";
        private const string hardwareConfig = "HardwareConfig";
        private const string ethernet = "ethernet";
        private const string wifiEmbedded = "wifiEmbedded";
        private const string wifiAccessory = "wifiAccessory";

        /// <summary>
        /// Parses uri on printer to read ipv6 link local address from Protocol. 
        /// </summary>
        /// <param name="protocolURI"></param>
        /// <returns>IPv6 link local address</returns>
        private static string ReadIpV6LinkLocalAddress(string protocolURI)
        {
            LogEntry("protocolURI=" + protocolURI);
            string ipV6Address = "";

            try
            {
                XElement xml = XElement.Parse(HttpUtil.ReadXmlData(protocolURI));

                // Takes the first IPv6Address anywhere in the document whose text starts with fe80
                // in any letter case, the link-local prefix; later matches are ignored, and when
                // none match the empty string is returned.
                foreach (XElement element in xml.Descendants(dd + "IPv6Address"))
                {
                    if (element.Value.ToLower().StartsWith("fe80"))
                    {
                        ipV6Address = CommonUtil.GetFormattedIpv6Address(element.Value);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Fetch, parse or formatting failures all end with the empty string, so callers
                // see either a formatted address or nothing.
                ipV6Address = "";
                LogException(ex);
            }

            LogExit("ipV6Address=" + ipV6Address);
            return ipV6Address;
        }

        /// <summary>
        /// Returns the text of the first MakeAndModelBase element on the product configuration
        /// page, or the empty string when the address is empty, the page is not reported as
        /// supported, or the request or parse fails.
        /// </summary>
        internal static string ReadModelNameFromDevice(string ipAddress)
        {
            LogEntry("ipAddress=" + ipAddress);
            string modelName = "";

            string ledmModelNameURI = @"/DevMgmt/ProductConfigDyn.xml";

            // An empty address returns early, before the matching exit log entry is written.
            if (string.IsNullOrEmpty(ipAddress))
                return modelName;

            if (HttpUtil.IsLedmUriSupported(ipAddress, ledmModelNameURI))
            {


                string uri = @"https://" + ipAddress + ledmModelNameURI;

                try
                {
                    XElement xml = XElement.Parse(HttpUtil.ReadXmlData(uri));
                    // First throws when no MakeAndModelBase element exists; the catch below turns
                    // that into the empty string.
                    modelName = xml.Descendants(dd + "MakeAndModelBase").First().Value;
                }
                catch (Exception ex)
                {
                    modelName = "";
                    LogException(ex);
                }
            }

            LogExit("modelName=" + modelName);
            return modelName;
        }

        /// <summary>
        /// Returns Model Number of printer extracted from the model name read from LEDM URI.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        internal static string ReadModelNumberFromDevice(string ipAddress)
        {
            // The empty name produced on any failure is passed to ExtractModelNumber as is, so its
            // handling of empty input decides the result in that case.
            return CommonUtil.ExtractModelNumber(ReadModelNameFromDevice(ipAddress));
        }

        /// <summary>
        /// Scans the adapter list for resource paths containing Eth or Wifi, matched
        /// case-sensitively, and returns the first link-local IPv6 address found on one of their
        /// protocol pages.
        /// </summary>
        internal static string GetIpV6LinkLocalAddress(string deviceIpAddress)
        {
            LogEntry("ipV4Address=" + deviceIpAddress);
            string ipV6LinkLocalAddress = "";

            if (string.IsNullOrEmpty(deviceIpAddress))
                return ipV6LinkLocalAddress;

            try
            {
                string ledmAdaptersUri = @"/DevMgmt/ProductConfigDyn.xml";
                // Support is probed on the product configuration path; when it is not reported,
                // the adapters page is never requested and the empty string is returned.
                if (HttpUtil.IsLedmUriSupported(deviceIpAddress, ledmAdaptersUri))
                {
                    XElement xml = XElement.Parse(HttpUtil.ReadXmlData(@"https://" + deviceIpAddress + @"/IoMgmt/Adapters"));

                    // Look for wired or wireless adapter and read its link local IPv6 address
                    foreach (XElement element in xml.Descendants(dd + "ResourceURI"))
                    {
                        if (element.Value.Contains("Eth") || element.Value.Contains("Wifi"))
                        {
                            ipV6LinkLocalAddress = ReadIpV6LinkLocalAddress(@"https://" + deviceIpAddress + element.Value + @"/Protocols");

                            if (!string.IsNullOrEmpty(ipV6LinkLocalAddress))
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            LogExit("ipV6Address=" + ipV6LinkLocalAddress);
            return ipV6LinkLocalAddress;
        }

        /// <summary>
        /// Same flow as ReadModelNameFromDevice, but returns the first SerialNumber element's text;
        /// an absent element, an unsupported page or any failure gives string.Empty.
        /// </summary>
        internal static string ReadSerialNumberFromDevice(string ipAddress)
        {
            LogEntry("ipAddress=" + ipAddress);
            string serialNumber = string.Empty;
            string ledmModelNameURI = @"/DevMgmt/ProductConfigDyn.xml";

            if (string.IsNullOrEmpty(ipAddress))
                return serialNumber;

            if (HttpUtil.IsLedmUriSupported(ipAddress, ledmModelNameURI))
            {

                string uri = @"https://" + ipAddress + ledmModelNameURI;

                try
                {
                    XElement xml = XElement.Parse(HttpUtil.ReadXmlData(uri));
                    serialNumber = xml.Descendants(dd + "SerialNumber").First().Value;
                }
                catch (Exception ex)
                {
                    serialNumber = string.Empty;
                    LogException(ex);
                }
            }

            LogExit("serialNumber=" + serialNumber);
            return serialNumber;
        }

        /// <summary>
        /// Returns null when the address is empty or the adapters page cannot be fetched or parsed,
        /// otherwise a list, possibly empty, of IPv4 and IPv6 address strings in adapter order.
        /// </summary>
        internal static List<string> GetIPAddressesFromLEDM(string ipAddress)
        {
            LogEntry("ipAddress=" + ipAddress);
            List<string> ipAddressList = null;            
            if (string.IsNullOrEmpty(ipAddress))
                return ipAddressList;

            try
            {
                // Fetch LEDM data of adapters
                XElement xml = ReadXmlData("https://"+ipAddress+ "/IoMgmt/Adapters");
                // The unqualified ReadXmlData call above resolves to this class's private wrapper,
                // which returns null instead of throwing.
                if (xml != null)
                {
                    // Get Adapter Elements from IoMgmt/Adapters                    
                    IEnumerable<XElement> adapters = from el in xml.Elements(io + "Adapter") select el;
                    ipAddressList = new List<string>();
                    if (adapters != null)
                    {
                        // Get protocol resource uri from Adapter
                        foreach (XElement adapter in adapters)
                        {
                            string resourceUri = ParseResourceUri(adapter);
                            if (!string.IsNullOrEmpty(resourceUri))
                            {
                                resourceUri = resourceUri + "/Protocols";
                                List<string> iPsFromProtocol = GetIPFromProtocol(ipAddress, resourceUri);
                                // A null result from a failed protocol fetch and an empty list are
                                // both skipped by this check.
                                if (iPsFromProtocol?.Count>0)
                                    ipAddressList.AddRange(iPsFromProtocol);
                            }

                        }



                        // If data from IoMgmt/Adapters is not sufficient, then check uri/Profiles/Active
                        if (ipAddressList?.Count == 0 && adapters != null)
                        {
                            // The fallback runs only when the protocol pass found nothing across
                            // all adapters; one address from any adapter suppresses it for every
                            // adapter.
                            foreach (XElement adapter in adapters)
                            {
                                string resourceUri = ParseResourceUri(adapter);
                                if (!string.IsNullOrEmpty(resourceUri))
                                {
                                    // The same adapter resource path is reused, so an adapter
                                    // rejected by ParseResourceUri is skipped in both passes.
                                    resourceUri = resourceUri + "/Profiles/Active";
                                    List<string> iPsFromProfile = GetIPFromActiveProfiles(ipAddress, resourceUri);
                                    if (iPsFromProfile?.Count > 0)
                                        ipAddressList.AddRange(iPsFromProfile);
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception after the list is created returns the addresses collected so far
                // rather than null.
                LogException(ex);
            }
            //Log Exit
            LogExit();
            return ipAddressList;
        }

        /// <summary>
        /// Get Uri of Protocols or Active profile for all hardwares of type eth0, wifi0, ethernet, wifiEmbedded, wifiAccessory
        /// </summary>
        /// <param name="adapter"></param>
        /// <returns></returns>
        private static string ParseResourceUri(XElement adapter)
        {
            //Log Entry
            LogEntry();
            // Empty is the default and tells callers to skip the adapter; a missing HardwareConfig
            // or Name also yields an empty name through the null-conditional chain, which then
            // fails both comparisons.
            string resourceUri = string.Empty;
            //Check for hardware name of eth0 or wifi0
            string hwdName = adapter.Descendants(io + hardwareConfig).Descendants(dd + "Name").FirstOrDefault()?.Value ?? string.Empty;
            LogInfo("hwdName=" + hwdName);
            // The hardware name is lowered before comparing, so ETH0 or Wifi0 also qualify.
            if (hwdName.ToLower().Equals(eth0) || hwdName.ToLower().Equals(wifi0))
            {
                //Check for DeviceConnectivityPortType of ethernet or wifiEmbedded or wifiAccessory
                string portType = adapter.Descendants(io + hardwareConfig).Descendants(dd + "DeviceConnectivityPortType").FirstOrDefault()?.Value ?? string.Empty;
                LogInfo("DeviceConnectivityPortType=" + portType);
                // Only the ethernet check lowers the port type; wifiEmbedded and wifiAccessory
                // need exact casing, so WIFIEMBEDDED is rejected. When accepted, the first
                // ResourceURI under ResourceNode/ResourceLink is taken, and without one the result
                // stays empty.
                if (portType.ToLower().Equals(ethernet) || portType.Equals(wifiEmbedded) || portType.Equals(wifiAccessory))
                {
                    //Both eth0, ethernet and wifi0, wifiEmbedded, wifiAccessory are a set
                    resourceUri = adapter.Descendants(map + "ResourceNode").Descendants(map + "ResourceLink").Descendants(dd + "ResourceURI").FirstOrDefault()?.Value ?? string.Empty;
                    LogInfo("Uri for "+ portType + " type is resourceUri="+resourceUri);
                }

            }

            //Log Exit
            LogExit();
            return resourceUri;
        }

        /// <summary>
        /// Parses NetworkProtocolDyn LEDM to get IPs from IPv4 and IPv6 from Protocol Elements
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        private static List<string> GetIPFromProtocol(string ipAddress, string uri)
        {
            //Log Entry
            LogEntry("ipAddress=" + ipAddress + ", uri="+uri);
            // Stays null when the page cannot be fetched or parsed, which lets the caller skip a
            // failed request the same way as a page with no addresses.
            List<string> iPs = null;
            try
            {
                XElement xml = ReadXmlData("https://" + ipAddress + uri);
                if (xml != null)
                {
                    // Each direct Protocol child contributes at most one IPv4 and then one IPv6
                    // address, in that order, so a protocol entry with both types enabled adds two
                    // items.
                    IEnumerable<XElement> protocol = from el in xml.Elements(io + "Protocol") select el;
                    if (protocol != null)
                    {
                        iPs = new List<string>();
                        foreach (XElement ipProtocol in protocol)
                        {
                            ReadIpFromProtocolElement(ipProtocol, iPs, ipv4);
                            ReadIpFromProtocolElement(ipProtocol, iPs, ipv6);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            //Log Exit
            LogExit();
            return iPs;
        }

        /// <summary>
        /// Parses ActiveProfiles LEDM to get IPs from IPv4 and IPv6 from NetworkProfile Elements
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        private static List<string> GetIPFromActiveProfiles(string ipAddress, string uri)
        {
            //Log Entry
            LogEntry("ipAddress=" + ipAddress + ", uri=" + uri);
            // Same contract as GetIPFromProtocol: null on a failed fetch, otherwise a list built
            // from the direct NetworkProfile children, IPv4 before IPv6 for each profile.
            List<string> iPs = null;

            try
            {
                XElement xml = ReadXmlData("https://" + ipAddress + uri);
                if (xml != null)
                {
                    IEnumerable<XElement> networkProfile = from el in xml.Elements(io + "NetworkProfile") select el;
                    if (networkProfile != null)
                    {
                        iPs = new List<string>();
                        foreach (XElement profile in networkProfile)
                        {
                            ReadIpFromProfileElement(profile, iPs, ipv4);
                            ReadIpFromProfileElement(profile, iPs, ipv6);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }

            //Log Exit
            LogExit();
            return iPs;
        }

        /// <summary>
        ///  Reads Protocol element and retrieves IP based on Network
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="ipList"></param>
        /// <param name="ipType"></param>
        private static void ReadIpFromProtocolElement(XElement xElement, List<string> ipList, string ipType)
        {
            //Log Entry
            LogEntry("ipType="+ipType);
            try
            {
                // FirstOrDefault returns null when the element lacks the dd:IPv4 or dd:IPv6 flag,
                // and reading Value then throws; the catch logs it and nothing is added for that
                // type.
                string network = xElement.Descendants(dd + ipType).FirstOrDefault().Value;
                // The comparison is exact and case-sensitive, so only the lowercase text enabled
                // admits an address.
                if ("enabled" == network)
                {
                    // For ipType IPv4 this walks io:Addresses, io:IPv4Addresses, io:IPv4Address
                    // and then takes the first dd:IPv4Address text beneath; only the first address
                    // of each type is kept.
                    IEnumerable<XElement> address = from el in xElement.Elements(io + "Addresses").Elements(io + ipType + "Addresses").Elements(io+ipType+"Address") select el;
                    // If no address element exists, evaluating the argument throws before Add
                    // runs, so the list is left unchanged.
                    ipList.Add(address.Descendants(dd+ipType + "Address").FirstOrDefault().Value);
                    LogInfo($"Retrieved IP from protocol element is, ipAddress={ipList.Last()}");
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }

            //Log Exit
            LogExit();
        }

        /// <summary>
        /// Reads NetworkProfile element and gets IP based on Connection State
        /// </summary>
        /// <param name="xElement"></param>
        /// <param name="ipList"></param>
        /// <param name="ipType"></param>
        private static void ReadIpFromProfileElement(XElement xElement, List<string> ipList, string ipType)
        {
            //Log Entry
            LogEntry("ipType=" + ipType);        
            try
            {
                // For ipType IPv6 the flag is the first dd:IPv6 under any io:IPv6Network
                // descendant; a missing flag throws, is logged, and adds nothing.
                string network = xElement.Descendants(io + ipType + "Network").Descendants(dd + ipType).FirstOrDefault().Value;
                if ("enabled" == network)
                {
                    IEnumerable<XElement> networkStatus = from el in xElement.Elements(io + ipType + "Network") select el;
                    // The address is the first dd:IPAddress under the direct io:IPv4Network or
                    // io:IPv6Network children; an enabled network without one throws before Add
                    // and leaves the list unchanged.
                    ipList.Add(networkStatus.Descendants(dd+"IPAddress").FirstOrDefault().Value);
                    LogInfo($"Retrieved IP from profile element is, ipAddress={networkStatus}");
                }
            }
            catch (Exception e)
            {
                LogException(e);
            }

            //Log Exit
            LogExit();
        }

        /// <summary>
        /// Returns Xelement data if data is not null else returns null value.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        private static XElement ReadXmlData(string uri)
        {
            //Log Entry
            LogEntry("uri="+uri);

            //Xml element
            XElement xml = null;

            // Turns both transport failures from HttpUtil.ReadXmlData and malformed XML into a
            // null return, which the IP readers test instead of catching.
            try
            {
                xml = XElement.Parse(HttpUtil.ReadXmlData(uri));
            }
            catch(Exception e)
            {
                LogException(e);
            }

            //Log Exit
            LogExit();

            return xml;
        }

        /// <summary>
        /// Returns the MAC address of the first connected HardwareConfig whose name contains eth or
        /// wifi in any case, or the empty string.
        /// </summary>
        internal static string GetMACAddressFromLedm(string ipAddress)
        {
            LogEntry("ipAddress=" + ipAddress);

            string macAddress = "";
            if (string.IsNullOrEmpty(ipAddress))
                return macAddress;

            try
            {

                string ledmAdaptersUri = "/DevMgmt/ProductConfigDyn.xml";
                // The adapters page is fetched only if the product configuration probe passes;
                // otherwise the empty string is returned without further requests.
                if (HttpUtil.IsLedmUriSupported(ipAddress, ledmAdaptersUri))
                {
                    // Get LEDM for Adapters Uri
                    XElement xml = XElement.Parse(HttpUtil.ReadXmlData(@"https://" + ipAddress + @"/IoMgmt/Adapters"));


                    // Get HardwareConfig section from LEDM
                    foreach (XElement element in xml.Descendants(io + "HardwareConfig"))
                    {
                        // Get Name of Hardware, if eth0, then it is wired, if wifi0, then wireless
                        string hardwareName = element.Element(dd + "Name").Value;

                        // Get Hardware IsConnected status
                        if (Convert.ToBoolean(element.Element(dd + "IsConnected").Value))
                        {
                            // Get MAC address of hardware which is having eth or wifi in its name
                            if ((hardwareName.ToLower().Contains("eth")) || (hardwareName.ToLower().Contains("wifi")))
                            {
                                // Disconnected entries are passed over, so a disconnected wired
                                // adapter listed before a connected wireless one yields the
                                // wireless MAC.
                                macAddress = element.Element(dd + "MacAddress").Value.ToString();
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(ex);
            }

            LogExit("MacAddress=" + macAddress);
            return macAddress;
        }




    }

}
