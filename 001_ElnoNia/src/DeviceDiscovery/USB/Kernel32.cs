using System;
using System.Runtime.InteropServices;

namespace ElnoNia.DeviceDiscovery.USB
{
    /// <summary>
    /// The kernel32.dll calls UsbStack makes besides DeviceIoControl: opening and closing the host
    /// controller and hub devices, and the user's UI language for string descriptors.
    /// </summary>
    internal static class Kernel32
    {
        internal const uint OPEN_EXISTING = 3;
        internal static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, int dwShareMode, IntPtr lpSecurityAttributes,
            uint dwCreationDisposition, int dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll")]
        internal static extern ushort GetUserDefaultUILanguage();
    }

    /// <summary>
    /// A printer UsbStack.Enumerate found: its product string, manufacturer and serial number
    /// strings, vendor and product IDs, and whether it has the LEDM interface.
    /// </summary>
    internal class USB_DEVICE_INFO
    {
        public string szDeviceName;
        public string szManufacturer;
        public string szSerialNumber;
        public ushort usProductID;
        public ushort usVendorID;
        public bool bIsLedm;
    }
}
