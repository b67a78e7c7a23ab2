using System;
using System.Collections.Generic;

namespace ElnoNia.DeviceDiscovery.USB
{
    /// <summary>
    /// Finds the printers attached by USB, through the USB stack of UsbStack.
    /// </summary>
    internal class USBPrinterDetecter
    {
        private List<DeviceClass> _usbPrinters = new List<DeviceClass>();

        /// <summary>
        /// Enumerates the USB printers again. Where the USB stack cannot be read (no kernel32.dll,
        /// or a failed device call) it finds none, and nothing is thrown.
        /// </summary>
        public void Detect()
        {
            _usbPrinters = new List<DeviceClass>();
            try
            {
                foreach (USB_DEVICE_INFO usbDevice in new UsbStack().Enumerate())
                {
                    _usbPrinters.Add(new DeviceClass
                    {
                        DetectMethod = "USB",
                        DeviceType = usbDevice.bIsLedm ? "LEDM" : "",
                        ModelName = usbDevice.szDeviceName,
                        SerialNumber = usbDevice.szSerialNumber,
                        FullSerialNumber = usbDevice.szSerialNumber,
                        DeviceManufacturer = usbDevice.szManufacturer,
                        VidPid = string.Format("VID_{0:X4}&PID_{1:X4}", usbDevice.usVendorID, usbDevice.usProductID),
                    });
                }
            }
            catch (Exception)
            {
                _usbPrinters.Clear();
            }
        }

        /// <summary>
        /// The printers the last Detect found.
        /// </summary>
        public List<DeviceClass> GetUSBPrinters()
        {
            return _usbPrinters;
        }
    }
}
