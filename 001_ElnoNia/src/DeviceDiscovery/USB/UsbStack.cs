/*
 * Walks the USB device tree through Windows device I/O control calls and collects connected
 * devices that match two vendor IDs and expose a printer interface. Enumerate opens each host
 * controller by index, gets its root hub name, opens that hub and reads its port count;
 * EnumerateHubPorts then queries each port and recurses into external hubs. For a matching device
 * it reads the configuration descriptor in two steps to find a printer interface and the LEDM
 * flag, picks a language ID, and reads the product, serial and manufacturer strings into a
 * USB_DEVICE_INFO. Results go into m_deviceList, which is replaced at the start of every Enumerate
 * call. Each hub handle is closed by the caller that opened it, after the walk of that hub's ports
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ElnoNia.DeviceDiscovery.USB
{
    class UsbStack
    {
        /// <summary>
        /// Holds the results of one Enumerate call and is filled by EnumerateHubPorts as matching
        /// devices are found, so it must be created before the recursive port walk runs.
        /// </summary>
        private List<USB_DEVICE_INFO> m_deviceList;

        /// <summary>
        /// Prepended to the hub names the driver returns so that CreateFile can open them as device
        /// paths.
        /// </summary>
        private const string DEVICE_FILE_PREFIX = "\\\\.\\";
        /// <summary>
        /// Enumerate appends the controller index to this path, so index 3 opens \\.\HCD3.
        /// </summary>
        private const string HC_SYMBOLIC_LINK = "\\\\.\\HCD";
        /// <summary>
        /// Host controllers are probed by index from 0 through 9; an absent controller yields an
        /// invalid handle and is skipped.
        /// </summary>
        private const int MAX_HOST_CONTROLLER = 10;
        /// <summary>
        /// Sizes the name fields: USB_ROOT_HUB_NAME holds one less than this (255 characters),
        /// while USB_HCD_DRIVERKEY_NAME holds the full 256.
        /// </summary>
        private const int ROOT_HUB_NAME_LENGTH = 256;

        /// <summary>
        /// A device is kept only if its idVendor equals this value or 0x4E8; other vendors are
        /// skipped before the configuration and string descriptors are read.
        /// </summary>
        private const ushort VID_HP_DEVICES = 0x03F0; // vendor ID

        private const uint GENERIC_READ = 0x80000000;
        private const int FILE_SHARE_READ = 1;
        /// <summary>
        /// Fallback language for string requests when the device lists it but does not list the
        /// user's UI language.
        /// </summary>
        private const ushort LANGID_ENGLISH_US = 0x0409;

        // USB device i/o controls
        internal const int IOCTL_GET_HCD_DRIVERKEY_NAME = 0x220424;
        internal const int IOCTL_USB_GET_ROOT_HUB_NAME = 0x220408;
        internal const int IOCTL_USB_GET_NODE_CONNECTION_NAME = 0x220414;
        internal const int IOCTL_USB_GET_NODE_INFORMATION = 0x220408;
        internal const int IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX = 0x220448;
        internal const int IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION = 0x220410;
        internal const int IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME = 0x220420;

        /// <summary>
        /// Serves as the wLength of string requests, as the character capacity of the marshaled
        /// name and string fields, and in sizing the configuration buffer (255 * 4 + 4 = 1024
        /// bytes).
        /// </summary>
        internal const int MAXIMUM_USB_STRING_LENGTH = 255;
        /// <summary>
        /// Descriptor type codes go in the high byte of the setup packet's wValue, and type 4 is
        /// matched against bDescriptorType while walking a configuration buffer.
        /// </summary>
        internal const int USB_STRING_DESCRIPTOR_TYPE = 3;
        internal const int USB_CONFIGURATION_DESCRIPTOR_TYPE = 2;
        internal const int USB_INTERFACE_DESCRIPTOR_TYPE = 4;

        /// <summary>
        /// Interface class and subclass values tested in GetPrintInterface: class 7 marks a printer
        /// interface, and class 255 with subclass 4 sets the LEDM flag.
        /// </summary>
        internal const int USB_DEVICE_CLASS_PRINTER = 7;
        internal const int USB_DEVICE_CLASS_VENDOR_SPECIFIC = 255;
        internal const int USB_DEVICE_SUBCLASS_HP_LEDM = 4;

        /// <summary>
        /// Overloads of the same kernel32 entry point differ only in how their buffers marshal;
        /// each struct overload passes one struct as both input and output, so the driver reads the
        /// index and setup fields set before the call and fills in the rest in place.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hFile, int dwIoControlCode, ref IntPtr lpInBuffer,
                    int nInBufferSize, ref IntPtr lpOutBuffer, int nOutBufferSize, out int nBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Used for the root hub name request, which has no input: a zero pointer and zero length
        /// are passed, and the driver fills only the output struct.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hFile, int dwIoControlCode, IntPtr lpInBuffer,
                    int nInBufferSize, ref USB_ROOT_HUB_NAME lpOutBuffer, int nOutBufferSize, out int nBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hFile, int dwIoControlCode, IntPtr lpInBuffer,
            int nInBufferSize, ref USB_HCD_DRIVERKEY_NAME lpOutBuffer, int nOutBufferSize, out int nBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hFile, int dwIoControlCode, ref USB_NODE_INFORMATION lpInBuffer,
            int nInBufferSize, ref USB_NODE_INFORMATION lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hFile, int dwIoControlCode, ref USB_NODE_CONNECTION_NAME lpInBuffer,
            int nInBufferSize, ref USB_NODE_CONNECTION_NAME lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hFile, int dwIoControlCode, ref USB_NODE_CONNECTION_INFORMATION_EX lpInBuffer,
            int nInBufferSize, ref USB_NODE_CONNECTION_INFORMATION_EX lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hFile, int dwIoControlCode, ref USB_DESCRIPTOR_REQUEST lpInBuffer,
            int nInBufferSize, ref USB_DESCRIPTOR_REQUEST lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hFile, int dwIoControlCode, ref USB_DESCRIPTOR_REQUEST_CONFIGURATION lpInBuffer,
            int nInBufferSize, ref USB_DESCRIPTOR_REQUEST_CONFIGURATION lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hFile, int dwIoControlCode, ref USB_DESCRIPTOR_REQUEST_CONFIGURATION_BUFFER lpInBuffer,
            int nInBufferSize, ref USB_DESCRIPTOR_REQUEST_CONFIGURATION_BUFFER lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern bool DeviceIoControl(IntPtr hFile, int dwIoControlCode, ref USB_NODE_CONNECTION_DRIVERKEY_NAME lpInBuffer,
            int nInBufferSize, ref USB_NODE_CONNECTION_DRIVERKEY_NAME lpOutBuffer, int nOutBufferSize, out int lpBytesReturned, IntPtr lpOverlapped);

        /// <summary>
        /// Returns a fresh list of the matching devices found under every host controller that
        /// opens; when none match it returns an empty list, not null.
        /// </summary>
        internal List<USB_DEVICE_INFO> Enumerate()
        {
            m_deviceList = new List<USB_DEVICE_INFO>();
            // Iterate through all of the host controllers.
            for (int i = 0; i < MAX_HOST_CONTROLLER; i++)
            {
                // With OPEN_EXISTING the open fails for indices with no controller, which is how
                // the loop skips them.
                IntPtr hHCDev = Kernel32.CreateFile(HC_SYMBOLIC_LINK + i, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, Kernel32.OPEN_EXISTING, 0, IntPtr.Zero);
                if (!hHCDev.Equals(Kernel32.INVALID_HANDLE_VALUE))
                {
                    IntPtr hRootHub = IntPtr.Zero;
                    int numberOfPorts = 0;

                    // Enumerate the root hub.
                    if (EnumRootHub(hHCDev, ref hRootHub, out numberOfPorts))
                    {
                        // Enumerate every port on the root hub.
                        EnumerateHubPorts(hRootHub, numberOfPorts);
                    }

                    // The hub handle is closed only after the port walk has finished, including
                    // when EnumRootHub opened the hub but then returned false.
                    if (hRootHub != IntPtr.Zero)
                    {
                        Kernel32.CloseHandle(hRootHub);
                    }
                    if (hHCDev != IntPtr.Zero)
                    {
                        Kernel32.CloseHandle(hHCDev);
                    }
                }
            }
            return m_deviceList;
        }

        /// <summary>
        /// Resolves the controller's root hub name, opens that hub and reads its port count,
        /// returning true only when the node reports itself as a hub. Once CreateFile has run,
        /// hRootHub holds its result, and closing it is left to the caller.
        /// </summary>
        private bool EnumRootHub(IntPtr hHCDev, ref IntPtr hRootHub, out int numberOfPorts)
        {
            numberOfPorts = 0;
            string rootHubName = GetRootHubName(hHCDev);

            if (string.IsNullOrEmpty(rootHubName))
            {
                return false;
            }

            // Build the full device interface path and open the root hub.
            string fullRootHubName = DEVICE_FILE_PREFIX + rootHubName;
            hRootHub = Kernel32.CreateFile(fullRootHubName, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, Kernel32.OPEN_EXISTING, 0, IntPtr.Zero);

            if (hRootHub.Equals(Kernel32.INVALID_HANDLE_VALUE))
            {
                return false;
            }

            // get information about the hub.
            int nBytesReturned;
            USB_NODE_INFORMATION nodeInformation = new USB_NODE_INFORMATION();
            // The same struct is passed as input and output; the driver overwrites it with the
            // node type and, for hubs, the hub descriptor.
            if (DeviceIoControl(hRootHub, IOCTL_USB_GET_NODE_INFORMATION, ref nodeInformation,
                Marshal.SizeOf(nodeInformation), ref nodeInformation, Marshal.SizeOf(nodeInformation), out nBytesReturned, IntPtr.Zero))
            {
                // The port count sits in the hub descriptor inside the union, which is only
                // meaningful for UsbHub nodes; a UsbMIParent node returns false with zero ports.
                if (nodeInformation.NodeType == USB_HUB_NODE.UsbHub)
                {
                    numberOfPorts = nodeInformation.u.HubInformation.HubDescriptor.bNumberOfPorts;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Follows the same sequence as EnumRootHub, but for a hub plugged into a port: the first
        /// argument is the parent hub handle passed in by EnumerateHubPorts and connectIndex is the
        /// port. The opened external hub comes back through hRootHub for the caller to walk and
        /// close.
        /// </summary>
        private bool EnumHub(IntPtr hHCDev, int connectIndex, ref IntPtr hRootHub, ref int nNumberOfPorts)
        {

            string rootHubName = GetExternalHubName(hHCDev, connectIndex);
            if (string.IsNullOrEmpty(rootHubName))
            {
                return false;
            }

            // Build the full device interface path and open the root hub.
            string fullRootHubName = DEVICE_FILE_PREFIX + rootHubName;
            hRootHub = Kernel32.CreateFile(fullRootHubName, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero, Kernel32.OPEN_EXISTING, 0, IntPtr.Zero);
            if (hRootHub.Equals(Kernel32.INVALID_HANDLE_VALUE))
            {
                return false;
            }

            // get information about the hub.
            USB_NODE_INFORMATION nodeInformation = new USB_NODE_INFORMATION();
            int nBytesReturned = 0;
            if (DeviceIoControl(hRootHub, IOCTL_USB_GET_NODE_INFORMATION, ref nodeInformation,
                Marshal.SizeOf(nodeInformation), ref nodeInformation, Marshal.SizeOf(nodeInformation), out nBytesReturned, IntPtr.Zero))
            {
                if (nodeInformation.NodeType == USB_HUB_NODE.UsbHub)
                {
                    nNumberOfPorts = nodeInformation.u.HubInformation.HubDescriptor.bNumberOfPorts;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks the parent hub for the name of the hub on the given port; an empty string signals
        /// failure and makes EnumHub return false.
        /// </summary>
        private string GetExternalHubName(IntPtr hHub, int connectionIndex)
        {
            USB_NODE_CONNECTION_NAME nodeConnectionName = new USB_NODE_CONNECTION_NAME();
            nodeConnectionName.ConnectionIndex = connectionIndex;
            int nBytesReturned;
            if (DeviceIoControl(hHub, IOCTL_USB_GET_NODE_CONNECTION_NAME, ref nodeConnectionName,
                Marshal.SizeOf(nodeConnectionName), ref nodeConnectionName, Marshal.SizeOf(nodeConnectionName), out nBytesReturned, IntPtr.Zero))
            {
                return nodeConnectionName.NodeName;
            }

            return "";
        }

        /// <summary>
        /// Queries each port of the hub in turn, recursing into external hubs and appending
        /// matching devices to m_deviceList. It returns false if a port query fails or a matching
        /// device has no product name; both cases skip the rest of this hub's ports, and devices
        /// already added stay in the list.
        /// </summary>
        private bool EnumerateHubPorts(IntPtr hRootHub, int numberOfPorts)
        {
            bool error = false;

            // Loop through all the ports on the hub.
            USB_NODE_CONNECTION_INFORMATION_EX NodeConnection = new USB_NODE_CONNECTION_INFORMATION_EX();

            // Hub ports are numbered from 1, so a hub with 4 ports is queried at indices 1 through
            // 4; a hub with zero ports skips the loop and returns true.
            for (int index = 1; index <= numberOfPorts; index++)
            {
                // One struct is reused for every port; only ConnectionIndex is set before each
                // call, and the driver overwrites the remaining fields.
                NodeConnection.ConnectionIndex = index;
                int nBytesReturned;

                bool success = DeviceIoControl(hRootHub, IOCTL_USB_GET_NODE_CONNECTION_INFORMATION_EX, ref NodeConnection,
                    Marshal.SizeOf(NodeConnection), ref NodeConnection, Marshal.SizeOf(NodeConnection), out nBytesReturned, IntPtr.Zero);

                if (!success)
                {
                    error = true; // Stop processing devices on this bus.
                    break;
                }

                // If the device connected to the port is an external hub, get the name of the external hub and recursively enumerate it.
                if (Convert.ToBoolean(NodeConnection.DeviceIsHub))
                {
                    // The external hub handle belongs to this iteration and is closed once that
                    // hub's ports have been walked, so nested hubs close in the reverse order of
                    // opening.
                    IntPtr hHub = IntPtr.Zero;
                    int extNumberOfPorts = 0;

                    if (EnumHub(hRootHub, NodeConnection.ConnectionIndex, ref hHub, ref extNumberOfPorts))
                    {
                        EnumerateHubPorts(hHub, extNumberOfPorts);
                    }
                    if (hHub != IntPtr.Zero)
                    {
                        Kernel32.CloseHandle(hHub);
                    }
                }
                else
                {
                    // If the device connected to the port is indeed plugged into physical port go ahead enumerate it.
                    if (NodeConnection.ConnectionStatus == USB_CONNECTION_STATUS.DeviceConnected)
                    {
                        string keyName;
                        // The driver key name itself is not used afterwards; only the success of
                        // the query gates the later checks, so a port whose query fails is
                        // skipped.
                        if (GetDriverKeyName(hRootHub, index, out keyName))
                        {
                            if (NodeConnection.DeviceDescriptor.idVendor == VID_HP_DEVICES || NodeConnection.DeviceDescriptor.idVendor == 0x4E8 /*1256*/)
                            {
                                bool bIsLedmPrinter = false;

                                // Check if this device has the printer interface and determine if it also supports LEDM.
                                if (GetDeviceConfiguration(hRootHub, index, out bIsLedmPrinter))
                                {
                                    // The language is chosen once per device, before any string is
                                    // read, so all three strings are requested in the same
                                    // language.
                                    ushort languageID = SelectLanguageID(hRootHub, index);
                                    string deviceName = GetStringDescriptor(hRootHub, index, NodeConnection.DeviceDescriptor.iProduct, languageID);

                                    // The product name is required; an empty result ends the walk
                                    // of this hub, whereas empty serial or manufacturer strings
                                    // are stored as they are.
                                    if (string.IsNullOrEmpty(deviceName))
                                    {
                                        error = true;
                                        break;
                                    }
                                    string serialNumber = GetStringDescriptor(hRootHub, index, NodeConnection.DeviceDescriptor.iSerialNumber, languageID);
                                    string manufacturer = GetStringDescriptor(hRootHub, index, NodeConnection.DeviceDescriptor.iManufacturer, languageID);

                                    USB_DEVICE_INFO device = new USB_DEVICE_INFO();
                                    device.szDeviceName = deviceName;
                                    device.usProductID = NodeConnection.DeviceDescriptor.idProduct;
                                    device.usVendorID = NodeConnection.DeviceDescriptor.idVendor;
                                    device.szManufacturer = manufacturer;
                                    device.szSerialNumber = serialNumber;
                                    // bIsLedm carries the flag GetPrintInterface sets when it
                                    // finds a vendor-specific interface with subclass 4.
                                    device.bIsLedm = bIsLedmPrinter;
                                    m_deviceList.Add(device);
                                }
                            }
                        }
                    }
                }
            }
            return !error;
        }

        /// <summary>
        /// Sends the root hub name request to a host controller handle and returns the name without
        /// the device prefix, or an empty string if the call fails.
        /// </summary>
        private string GetRootHubName(IntPtr hHCDev)
        {
            USB_ROOT_HUB_NAME rootHubName = new USB_ROOT_HUB_NAME();
            int nBytesReturned = 0;
            if (DeviceIoControl(hHCDev, IOCTL_USB_GET_ROOT_HUB_NAME, IntPtr.Zero, 0, ref rootHubName,
                Marshal.SizeOf(rootHubName), out nBytesReturned, IntPtr.Zero))
            {
                return rootHubName.RootHubName;
            }
            return "";
            }

        /// <summary>
        /// Reads the driver key name of the device on the given port; when the call fails, keyName
        /// stays empty and the result is false.
        /// </summary>
        private bool GetDriverKeyName(IntPtr hRootHub, int nPortNumber, out string keyName)
        {
            keyName = "";
            USB_NODE_CONNECTION_DRIVERKEY_NAME driverKeyName = new USB_NODE_CONNECTION_DRIVERKEY_NAME();
            driverKeyName.ConnectionIndex = nPortNumber;
            int nBytes;

            if (DeviceIoControl(hRootHub, IOCTL_USB_GET_NODE_CONNECTION_DRIVERKEY_NAME, ref driverKeyName,
                Marshal.SizeOf(driverKeyName), ref driverKeyName, Marshal.SizeOf(driverKeyName), out nBytes, IntPtr.Zero))
            {
                keyName = driverKeyName.DriverKeyName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the configuration descriptor in two requests and reports whether it contains a
        /// printer interface. The first request asks only for the fixed configuration header, whose
        /// wTotalLength gives the size of the full configuration including all its interface and
        /// endpoint descriptors. The second request asks for that many bytes into the 1024-byte
        /// buffer struct.
        /// </summary>
        private bool GetDeviceConfiguration(IntPtr hRootHub, int nPortNumber, out bool bIsLedmPrinter)
        {
            var bFoundPrinterInterface = false;
            bIsLedmPrinter = false;

            // Now get configuration descriptor.
            USB_DESCRIPTOR_REQUEST_CONFIGURATION configDescriptorRequest = new USB_DESCRIPTOR_REQUEST_CONFIGURATION();
            configDescriptorRequest.ConnectionIndex = nPortNumber;
            // wValue puts configuration type 2 in the high byte and index 0 in the low byte,
            // giving 0x0200.
            configDescriptorRequest.SetupPacket.wValue = USB_CONFIGURATION_DESCRIPTOR_TYPE << 8;
            // wLength asks only for the header, which is enough to learn wTotalLength.
            configDescriptorRequest.SetupPacket.wLength = (ushort)Marshal.SizeOf(new USB_CONFIGURATION_DESCRIPTOR());

            int nBytes;

            if (DeviceIoControl(hRootHub, IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION, ref configDescriptorRequest,
                Marshal.SizeOf(configDescriptorRequest), ref configDescriptorRequest, Marshal.SizeOf(configDescriptorRequest), out nBytes, IntPtr.Zero))
            {
                try
                {
                    USB_DESCRIPTOR_REQUEST_CONFIGURATION_BUFFER configDescriptor = new USB_DESCRIPTOR_REQUEST_CONFIGURATION_BUFFER();
                    configDescriptor.ConnectionIndex = nPortNumber;
                    configDescriptor.SetupPacket.wValue = USB_CONFIGURATION_DESCRIPTOR_TYPE << 8;
                    // Uses the length reported by the first request; for example, a configuration
                    // with a wTotalLength of 32 asks for 32 bytes.
                    configDescriptor.SetupPacket.wLength = configDescriptorRequest.Data.wTotalLength;
                    int nConfigBytes;

                    if (DeviceIoControl(hRootHub, IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION, ref configDescriptor,
                        Marshal.SizeOf(configDescriptor), ref configDescriptor, Marshal.SizeOf(configDescriptor), out nConfigBytes, IntPtr.Zero))
                    {
                        // nConfigBytes bounds the descriptor walk; the LEDM flag is written
                        // through the out parameter even when no printer interface is found.
                        bFoundPrinterInterface = GetPrintInterface(configDescriptor.data, nConfigBytes, out bIsLedmPrinter);
                    }
                }
                catch (Exception)
                {
                    // We may not have read the entire descriptor and we may get a marshalling error due to garbage overflow. Just ignore and move on.
                }
            }
            // Returns false if either request fails or parsing throws.
            return bFoundPrinterInterface;
        }


        /// <summary>
        /// Reads one string descriptor from the device on a port. wValue combines type 3 in the
        /// high byte with the descriptor index, so index 2 gives 0x0302, and wIndex carries the
        /// language ID. An empty string is returned if the request fails.
        /// </summary>
        private string GetStringDescriptor(IntPtr hRootHub, int connectionIndex, byte descriptorIndex, ushort languageID)
        {
            USB_DESCRIPTOR_REQUEST request = new USB_DESCRIPTOR_REQUEST();
            request.ConnectionIndex = connectionIndex;
            request.SetupPacket.wValue = (ushort)((USB_STRING_DESCRIPTOR_TYPE << 8) | descriptorIndex);
            request.SetupPacket.wIndex = languageID;
            request.SetupPacket.wLength = MAXIMUM_USB_STRING_LENGTH;
            int nBytesReturned;

            if (DeviceIoControl(hRootHub, IOCTL_USB_GET_DESCRIPTOR_FROM_NODE_CONNECTION, ref request,
                Marshal.SizeOf(request), ref request, Marshal.SizeOf(request), out nBytesReturned, IntPtr.Zero))
            {
                return request.Data.bString;
            }

            return "";
        }


        /// <summary>
        /// Picks the language ID for string requests: the user's UI language if the device lists
        /// it, otherwise US English if listed, otherwise the first language the device lists, and 0
        /// when the list cannot be read.
        /// </summary>
        private ushort SelectLanguageID(IntPtr hRootHub, int connectionIndex)
        {
            //
            // Sidebar: There are two ways to do this:
            //   Method A (correct): Send a Get_Descriptor(String) for String Descriptor 0.
            //                       This will give you a list of what languages the device supports.
            //                       Then pick the best language and send a Get_Descriptor(String) for
            //                       your string descriptor.
            //   Method B (wrong, but often works): Just send a Get_Descriptor(String) using  the hard-coded US English Language ID (0x0409) for your string.
            //
            // Method A is expected.
            //
            string language = GetStringDescriptor(hRootHub, connectionIndex, 0, 0);

            if (string.IsNullOrEmpty(language))
            {
                return 0;
            }

            // Use the user's default language if it was supported by the device otherwise use English else use the first language the device supports.
            ushort userLanguageID = Kernel32.GetUserDefaultUILanguage();

            // Convert.ToChar turns the numeric ID into the matching character for the search; for
            // example, a list holding 0x0407 and 0x0409 with a user language of 0x0407 returns
            // 0x0407.
            if (language.IndexOf(Convert.ToChar(userLanguageID)) != -1)
            {
                return userLanguageID;
            }

            if (language.IndexOf(Convert.ToChar(LANGID_ENGLISH_US)) != -1)
            {
                return LANGID_ENGLISH_US;
            }

            // The first character is converted back to its numeric value, so a list holding only
            // 0x0411 returns 0x0411.
            return Convert.ToUInt16(language[0]);
        }

        /// <summary>
        /// Walks the raw configuration bytes one descriptor at a time, stepping forward by each
        /// descriptor's own bLength, so endpoint and class-specific descriptors are passed over
        /// unparsed. It returns true if any interface has the printer class, and it sets
        /// isLedmPrinter separately when any interface is vendor specific with subclass 4, so both
        /// can be true for one device. For example, a buffer that starts with a 9-byte
        /// configuration descriptor moves the offset to 9, where an interface descriptor of type 4
        /// is parsed.
        /// </summary>
        private bool GetPrintInterface(byte[] configBuffer, int bufferLen, out bool isLedmPrinter)
        {
            isLedmPrinter = false;

            bool foundInterface = false;
            int nConfigOffset = 0;

            // This is not done exactly as documented by MS in GetDeviceConfigInfo. That approach is a quickly falling apart post Vista because it's a nightmare of 
            // type overlap between various versions of OS and their driver headers. We will avoid that headache by achieving the same goal using a more universal approach.

            //Let's get the interface (or MI) endpoint to the device. If isLedmDevice is true, it means, the endpoint is in an MI and vendor specific.
            while (nConfigOffset < bufferLen)
            {
                USB_COMMON_DESCRIPTOR commonDesc = new USB_COMMON_DESCRIPTOR();

                // Copy just common descriptor data.
                byte[] cmDesc = new byte[Marshal.SizeOf(commonDesc)];
                // Only the two header bytes are copied, so the type and length can be read before
                // deciding how to parse; Buffer.BlockCopy throws if fewer bytes remain, and the
                // catch in GetDeviceConfiguration absorbs that.
                Buffer.BlockCopy(configBuffer, nConfigOffset, cmDesc, 0, cmDesc.Length);
                // The byte array is pinned so that PtrToStructure reads from a fixed address, and
                // the handle is freed right after so the array does not stay pinned.
                var gh = GCHandle.Alloc(cmDesc, GCHandleType.Pinned);
                commonDesc = (USB_COMMON_DESCRIPTOR)Marshal.PtrToStructure(gh.AddrOfPinnedObject(), typeof(USB_COMMON_DESCRIPTOR));
                gh.Free();

                // If we find that we are at the interface descriptor then check to see if this is a printer device or MI device.
                if (commonDesc.bDescriptorType == USB_INTERFACE_DESCRIPTOR_TYPE) // INTERFACE
                {
                    // Copy just interface descriptor.
                    USB_INTERFACE_DESCRIPTOR interfaceDesc = new USB_INTERFACE_DESCRIPTOR();
                    byte[] interfaceDescriptorBuffer = new byte[Marshal.SizeOf(interfaceDesc)];
                    // The interface descriptor is copied from the same offset, because its first
                    // two bytes are the common header just read.
                    Buffer.BlockCopy(configBuffer, nConfigOffset, interfaceDescriptorBuffer, 0, interfaceDescriptorBuffer.Length);

                    gh = GCHandle.Alloc(interfaceDescriptorBuffer, GCHandleType.Pinned);
                    interfaceDesc = (USB_INTERFACE_DESCRIPTOR)Marshal.PtrToStructure(gh.AddrOfPinnedObject(), typeof(USB_INTERFACE_DESCRIPTOR));
                    gh.Free();

                    // We found it, it better be a printer device.
                    if (interfaceDesc.bInterfaceClass == USB_DEVICE_CLASS_PRINTER)
                    {
                        foundInterface = true;
                    }

                    // We found it, it better be a printer MI device and the MI mapping is vendor specific.
                    if ((interfaceDesc.bInterfaceClass == USB_DEVICE_CLASS_VENDOR_SPECIFIC) && (interfaceDesc.bInterfaceSubClass == USB_DEVICE_SUBCLASS_HP_LEDM))
                    {
                        isLedmPrinter = true;
                    }
                }
                // Advance to the next common descriptor.
                nConfigOffset += commonDesc.bLength;

                // Possible to get into an endless loop with a corrupted configuration buffer. If they end is not what we expected break out.
                if (commonDesc.bLength == 0)
                {
                    break;
                }
            }

            // A buffer with no printer-class interface descriptor, or one whose walk stops at a
            // zero bLength before reaching one, returns false.
            return foundInterface;
        }

        #region IOCTL structures

        /// <summary>
        /// Output of the root hub name request: RootHubName is read as up to 255 characters, and
        /// CharSet.Auto marshals it as Unicode on Windows.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct USB_ROOT_HUB_NAME
        {
            public int ActualLength;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ROOT_HUB_NAME_LENGTH - 1)]
            public string RootHubName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct USB_HUB_NAME
        {
            public int ActualLength;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXIMUM_USB_STRING_LENGTH)]
            public string HubName;
        }


        /// <summary>
        /// Input and output of the node connection name request: ConnectionIndex must be set to the
        /// port before the call, and NodeName receives the external hub's name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct USB_NODE_CONNECTION_NAME
        {
            public int ConnectionIndex;
            public int ActualLength;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXIMUM_USB_STRING_LENGTH)]
            public string NodeName;
        }

        /// <summary>
        /// Same pattern as USB_NODE_CONNECTION_NAME, returning the driver key name of the device on
        /// ConnectionIndex.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct USB_NODE_CONNECTION_DRIVERKEY_NAME
        {
            public int ConnectionIndex;
            public int ActualLength;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXIMUM_USB_STRING_LENGTH)]
            public string DriverKeyName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct USB_HCD_DRIVERKEY_NAME
        {
            public int ActualLength;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = ROOT_HUB_NAME_LENGTH)]
            public string Name;
        }

        /// <summary>
        /// A C# struct with no StructLayout attribute is still laid out sequentially. wValue holds
        /// the descriptor type and index, wIndex the language ID for string requests, and wLength
        /// the most bytes the device may return.
        /// </summary>
        internal struct USB_SETUP_PACKET
        {
            public byte bmRequest;
            public byte bRequest;
            public ushort wValue;
            public ushort wIndex;
            public ushort wLength;
        }

        /// <summary>
        /// Request and reply share one struct: GetStringDescriptor fills in ConnectionIndex and
        /// SetupPacket, and Data receives the string descriptor the device sends back.
        /// </summary>
        internal struct USB_DESCRIPTOR_REQUEST
        {
            public int ConnectionIndex;
            public USB_SETUP_PACKET SetupPacket;
            public USB_STRING_DESCRIPTOR Data;
        }

        /// <summary>
        /// bLength and bDescriptorType come before the text, and bString takes up to 255 characters
        /// of the descriptor's UTF-16 data.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct USB_STRING_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAXIMUM_USB_STRING_LENGTH)]
            public string bString;
        }

        /// <summary>
        /// Pack = 1 keeps this at exactly two bytes, the header every USB descriptor begins with,
        /// which is what GetPrintInterface copies at each offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Auto)]
        internal struct USB_COMMON_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
        }

        /// <summary>
        /// Only wTotalLength is used from this header; it is the byte count of the whole
        /// configuration and becomes the wLength of the second request.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct USB_CONFIGURATION_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public ushort wTotalLength;
            public byte bNumInterfaces;
            public byte bConfigurationValue;
            public byte iConfiguration;
            public byte bmAttributes;
            public byte MaxPower;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct USB_DESCRIPTOR_REQUEST_CONFIGURATION
        {
            public int ConnectionIndex;
            public USB_SETUP_PACKET SetupPacket;
            public USB_CONFIGURATION_DESCRIPTOR Data;
        }

        /// <summary>
        /// data holds 255 * 4 + 4 = 1024 bytes, the most of a configuration the second request can
        /// receive.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct USB_DESCRIPTOR_REQUEST_CONFIGURATION_BUFFER
        {
            public int ConnectionIndex;
            public USB_SETUP_PACKET SetupPacket;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAXIMUM_USB_STRING_LENGTH * 4 + 4)]
            public byte[] data;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct USB_ENDPOINT_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public byte bEndpointAddress;
            public byte bmAttributes;
            public ushort wMaxPacketSize;
            public byte bInterval;
        }

        /// <summary>
        /// Backed by uint to match the node type field the driver writes; UsbHub is 0 and
        /// UsbMIParent is 1.
        /// </summary>
        public enum USB_HUB_NODE : uint
        {
            UsbHub,
            UsbMIParent
        }

        /// <summary>
        /// Pack = 1 keeps bNumberOfPorts at byte offset 2, where the hub descriptor stores it; the
        /// 64-byte mask array fixes the struct's marshaled size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct USB_HUB_DESCRIPTOR
        {
            public byte bDescriptorLength;
            public byte bDescriptorType;
            public byte bNumberOfPorts;
            public short wHubCharacteristics;
            public byte bPowerOnToPowerGood;
            public byte bHubControlCurrent;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] bRemoveAndPowerMask;


        }
        internal struct USB_HUB_INFORMATION
        {
            public USB_HUB_DESCRIPTOR HubDescriptor;
            public byte HubIsBusPowered;
        }

        internal struct USB_MI_PARENT_INFORMATION
        {
            public int NumberOfInterfaces;
        }

        /// <summary>
        /// Explicit layout puts both members at offset 0, like a C union; which one is valid
        /// depends on NodeType, and EnumRootHub and EnumHub read HubInformation only after checking
        /// for UsbHub.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct UsbNodeUnion
        {
            [FieldOffset(0)]
            public USB_HUB_INFORMATION HubInformation;
            [FieldOffset(0)]
            public USB_MI_PARENT_INFORMATION MiParentInformation;
        }

        // Represents information about a USB hub or a USB hub's parent.
        internal struct USB_NODE_INFORMATION
        {
            public USB_HUB_NODE NodeType;
            public UsbNodeUnion u;
        }

        /// <summary>
        /// Pack = 1 gives the 18-byte standard device descriptor layout; iManufacturer, iProduct
        /// and iSerialNumber are string descriptor indices that EnumerateHubPorts passes to
        /// GetStringDescriptor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct USB_DEVICE_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public ushort bcdUSB;
            public byte bDeviceClass;
            public byte bDeviceSubClass;
            public byte bDeviceProtocol;
            public byte bMaxPacketSize0;
            public ushort idVendor;
            public ushort idProduct;
            public ushort bcdDevice;
            public byte iManufacturer;
            public byte iProduct;
            public byte iSerialNumber;
            public byte bNumConfigurations;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct USB_PIPE_INFO
        {
            public USB_ENDPOINT_DESCRIPTOR EndpointDescriptor;
            public uint ScheduleOffset;
        }
        /// <summary>
        /// Values are implicit from 0, so member order must not change: DeviceConnected is 1, the
        /// only status EnumerateHubPorts accepts for ports that do not hold a hub.
        /// </summary>
        public enum USB_CONNECTION_STATUS
        {
            NoDeviceConnected,
            DeviceConnected,
            DeviceFailedEnumeration,
            DeviceGeneralFailure,
            DeviceCausedOvercurrent,
            DeviceNotEnoughPower,
            DeviceNotEnoughBandwidth,
            DeviceHubNestedTooDeeply,
            DeviceInLegacyHub
        }

        /// <summary>
        /// Pack = 1 keeps each field at the byte offset the driver fills; DeviceIsHub is a byte
        /// treated as true when nonzero, and PipeList reserves room for 32 pipe entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct USB_NODE_CONNECTION_INFORMATION_EX
        {
            public int ConnectionIndex;
            public USB_DEVICE_DESCRIPTOR DeviceDescriptor;
            public byte CurrentConfigurationValue;
            public byte Speed;
            public byte DeviceIsHub;
            public short DeviceAddress;
            public int NumberOfOpenPipes;
            public USB_CONNECTION_STATUS ConnectionStatus;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public USB_PIPE_INFO[] PipeList;
        }

        /// <summary>
        /// Nine bytes matching a standard interface descriptor, of which only bInterfaceClass and
        /// bInterfaceSubClass are checked.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal struct USB_INTERFACE_DESCRIPTOR
        {
            public byte bLength;
            public byte bDescriptorType;
            public byte bInterfaceNumber;
            public byte bAlternateSetting;
            public byte bNumEndpoints;
            public byte bInterfaceClass;
            public byte bInterfaceSubClass;
            public byte bInterfaceProtocol;
            public byte iInterface;
        }
        #endregion
    }
}
