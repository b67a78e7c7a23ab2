/*
 * Collects the printers visible to this machine into one list of HPDevice records, first from the
 * USB provider and then from the WSD network provider. DiscoverAllOnlinePrinters passes a single
 * list through both discovery methods. Each method appends to the list it receives and creates the
 * list only when it has a device to add, so the result is null when nothing was found. The shared
 * lock keeps two callers from running discovery at the same time.
 */
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Ixvevo.PrintScanDoctor.Issues.Utils;

using System.Collections.Generic;
using System.Linq;

namespace Ixvevo.PrintScanDoctor.Helpers
{

    internal static class DeviceHelper
    {
        private static readonly object lockObj = new object();

        internal static List<HPDevice> DiscoverAllOnlinePrinters()
        {
            LoggerUtil.LogEntry();
            List<HPDevice> hpDeviceList = null;
            // USB entries end up ahead of network entries in the returned list because USB
            // discovery runs first.
            lock (lockObj)
            {
                // Discover USB printers
                hpDeviceList = DiscoverUSBPrinters(hpDeviceList);

                // Discover WSD printers
                hpDeviceList = DiscoverWSDPrinters(hpDeviceList);
            }
            // The null-conditional keeps this log line from throwing when neither provider found a
            // printer; the count then prints as empty.
            LoggerUtil.LogInfo($"Detected Printers count={hpDeviceList?.Count}");
            LoggerUtil.LogExit();
            return hpDeviceList;
        }

        internal static List<HPDevice> DiscoverWSDPrinters(List<HPDevice> hpDeviceList)
        {
            LoggerUtil.LogEntry();
            WsdDeviceProvider wsdDeviceProvider = new WsdDeviceProvider(null);
            var wsdDevices = wsdDeviceProvider.GetDiscoveredPrintersList();
            // A null list from the provider is treated as no devices.
            foreach (var wsdDevice in wsdDevices ?? Enumerable.Empty<Device>())
            {
                // Network entries without an IP address are dropped, so a WSD device the provider
                // found but could not address never reaches the list.
                if (string.IsNullOrWhiteSpace(wsdDevice.IpAddress))
                {
                    continue;
                }

                // The list is created only on first use, so a caller that passed null gets null
                // back unless at least one device is added.
                hpDeviceList = hpDeviceList ?? new List<HPDevice>();
                hpDeviceList.Add(new HPDevice
                {
                    FullModelName = wsdDevice.FullName,
                    ModelName = wsdDevice.ModelName,
                    SerialNumber = wsdDevice.SerialNumber,
                    IpAddress = wsdDevice.IpAddress,
                    HostName = wsdDevice.HostName,
                    MdnsHostName = wsdDevice.MdnsHostName,
                    UUId = wsdDevice.ContainerId,
                    VendorId = wsdDevice.VendorId,
                    ProductId = wsdDevice.ProductId,
                    Connection = DeviceConnection.Network,
                });
            }
            LoggerUtil.LogExit();
            return hpDeviceList;
        }

        internal static List<HPDevice> DiscoverUSBPrinters(List<HPDevice> hpDeviceList)
        {
            LoggerUtil.LogEntry();
            // The header is logged even when no USB printer is found, and in that case it is the
            // whole log entry.
            string usbPrinterslogs = "Detected USB Printers:\r\n";
            int count = 0;
            UsbDeviceProvider usbDeviceProvider = new UsbDeviceProvider();
            var usbDevices = usbDeviceProvider.GetDiscoveredPrintersList();
            if (usbDevices != null)
                foreach (var usbPrinter in usbDevices)
                {
                    hpDeviceList = hpDeviceList ?? new List<HPDevice>();
                    hpDeviceList.Add(new HPDevice
                    {
                        ModelName = usbPrinter.ModelName,
                        SerialNumber = usbPrinter.SerialNumber,
                        IpAddress = "",
                        HostName = "",
                        UUId = "",
                        VendorId = usbPrinter.VendorId,
                        ProductId = usbPrinter.ProductId,
                        Connection = DeviceConnection.Usb,
                    });
                    // The pre-increment numbers devices from 1. VID and PID are logged as
                    // uppercase hex without a prefix, so a vendor id of 4660 appears as 1234.
                    usbPrinterslogs = usbPrinterslogs + $"\r\n\t=====> USB Device # {++count}\r\n"
                    + $"\t=====> ModelName = {usbPrinter.ModelName}\r\n"
                    + $"\t=====> SerialNumber = {usbPrinter.SerialNumber}\r\n"
                    + $"\t=====> VID = {usbPrinter.VendorId.ToString("X")}\r\n"
                    + $"\t=====> PID = {usbPrinter.ProductId.ToString("X")}\r\n";
                }
            LoggerUtil.LogMultiLineInfo(usbPrinterslogs);
            LoggerUtil.LogExit();
            return hpDeviceList;
        }
    }
}
