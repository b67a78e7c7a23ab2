/*
 * Gathers printers from two sources into one list of DeviceClass records. USB enumeration runs on
 * the calling thread, and a network search runs on a worker task with a bounded wait. USB records
 * then get a shortened serial number. Each network device with a host name becomes a DeviceClass
 * and is also appended as a row to the shared Common.dtGBLPrinterInput table. The network result
 * passes from the worker task to the caller through one field.
 */
using Ixvevo.PrintScanDoctor;
using Ixvevo.PrintScanDoctor.Enums;
using ElnoNia.DeviceDiscovery.USB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace ElnoNia.DeviceDiscovery
{
    /// <summary>
    /// Describes a discovered printer.
    /// </summary>
    [DataContract]
    public class DeviceClass
    {
        /// <summary>
        /// Setters are internal, so only this assembly fills a record, and DataMember marks each
        /// property for data contract serialization.
        /// </summary>
        [DataMember]
        public string DetectMethod { get; internal set; }
        [DataMember]
        public string DeviceType { get; internal set; }
        [DataMember]
        public string FullSerialNumber { get; internal set; }
        [DataMember]
        public string IpAddress { get; internal set; }
        [DataMember]
        public bool IsDefaultPrinter { get; internal set; }
        [DataMember]
        public string ModelName { get; internal set; }
        [DataMember]
        public string ModelNumber { get; internal set; }
        /// <summary>
        /// Holds the serial cut to at most ten characters by FormatSerialNumber, while
        /// FullSerialNumber keeps it as reported.
        /// </summary>
        [DataMember]
        public string SerialNumber { get; internal set; }
        [DataMember]
        public string VidPid { get; internal set; }
        [DataMember]
        public string HostName { get; internal set; }
        [DataMember]
        public string DeviceManufacturer { get; internal set; }
        [DataMember]
        public string DeviceUUID { get; internal set; }
    }

    internal class DeviceDetection
    {
        #region Members
        /// <summary>
        /// Written by the worker task in DiscoverOnlinePrinters and read once after the wait; it is
        /// null at that read if the search threw or had not yet finished.
        /// </summary>
        private List<HPDevice> _discoveredOnlineDevices;
        /// <summary>
        /// Multiplied by 1000 for Task.Wait, so 150 gives a limit of 150000 ms.
        /// </summary>
        private int _discoveryTimeout = 150; //seconds
        private List<string> _wifiDetectedPrinterModelNameList;
        private USBPrinterDetecter _USBPrinterDetecter = new USBPrinterDetecter();
        /// <summary>
        /// Created once in the constructor and only appended to, so records from each pass on the
        /// same instance accumulate.
        /// </summary>
        List<DeviceClass> _allDiscoveredDevices;
        #endregion

        #region Public Methods
        public DeviceDetection()
        {
            _allDiscoveredDevices = new List<DeviceClass>();
        }

        /// <summary>
        /// When cancelToken is cancelled before the wait ends, the method returns before anything
        /// is merged; other failures of the wait are swallowed and merging goes on.
        /// </summary>
        public async void StartDeviceDetection(CancellationToken cancelToken)
        {
            _USBPrinterDetecter.Detect();

            try
            {
                Task t = Task.Run(() =>
                {
                    DiscoverOnlinePrinters();
                }, cancelToken);

                // The bounded wait keeps the pass from blocking for more than the timeout; a search
                // still running then is left, and the pass goes on without its printers.
                if (t.Wait(_discoveryTimeout * 1000, cancelToken))
                {
                    await t;
                }
            }
            catch (OperationCanceledException)
            {
                // A cancelled pass adds nothing, although Detect has already refreshed the USB
                // list.
                return;
            }
            catch (Exception)
            {

            }

            List<string> serialnumberList = new List<string>();

            List<DeviceClass> usbPrinters = _USBPrinterDetecter.GetUSBPrinters();
            if (usbPrinters != null && usbPrinters.Count > 0)
            {
                foreach (DeviceClass printer in usbPrinters)
                {
                    // Shortens the record's own SerialNumber in place on the objects the detector
                    // holds, while FullSerialNumber keeps the original.
                    printer.SerialNumber = FormatSerialNumber(printer.SerialNumber);
                    serialnumberList.Add(printer.FullSerialNumber);
                }

                _allDiscoveredDevices.AddRange(usbPrinters);
            }

            if (_discoveredOnlineDevices != null && _discoveredOnlineDevices.Count > 0)
            {
                foreach (HPDevice hpDevice in this._discoveredOnlineDevices)
                {
                    // Devices without a host name are left out of both the list and the table.
                    if (!string.IsNullOrEmpty(hpDevice.HostName))
                    {
                        _allDiscoveredDevices.Add(CreateDeviceClass(hpDevice));
                        serialnumberList.Add(hpDevice.SerialNumber);
                        // Cells are set by index, so this order must match the column layout of
                        // Common.dtGBLPrinterInput.
                        DataRow dr = Common.dtGBLPrinterInput.NewRow();
                        dr[0] = false;                //Selected
                        dr[1] = hpDevice.IpAddress;   //Printer IP
                        dr[2] = hpDevice.HostName;    //Printer Name
                        dr[3] = new NetworkCredential("", "").SecurePassword; //Password
                        dr[4] = hpDevice.ModelName;   //Printer Model name
                        dr[5] = "";                   //Status
                        dr[6] = "";                    //Reason
                        Common.dtGBLPrinterInput.Rows.Add(dr);
                    }
                }
            }
        }

        public List<string> GetWiFiDetectedPrinterModelNameList()
        {
            return _wifiDetectedPrinterModelNameList;
        }
        #endregion

        #region Private Methods
        private void DiscoverOnlinePrinters()
        {
            try
            {
                // Any exception here is swallowed, leaving _discoveredOnlineDevices as it was.
                PrintScanDoctor printScanDoctor = new PrintScanDoctor();
                this._discoveredOnlineDevices = printScanDoctor.DiscoverOnlinePrinters();
            }
            catch (Exception)
            {
                
            }
        }

        private static string ConvertToIPv4(string printerIPAddress)
        {
            if (string.IsNullOrEmpty(printerIPAddress))
            {
                return string.Empty;
            }

            string outputIP = string.Empty;
            try
            {
                IPHostEntry iPHostEntry = Dns.GetHostEntry(printerIPAddress);
                if (iPHostEntry != null && iPHostEntry.AddressList?.Length > 0)
                {
                    foreach (IPAddress aIPAddress in iPHostEntry.AddressList)
                    {
                        if (aIPAddress.AddressFamily == AddressFamily.InterNetwork)
                        {
                            outputIP = aIPAddress.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
                
            }

            return outputIP;
        }

        /// <summary>
        /// Keeps at most the first ten characters, so "CN12345678AB" becomes "CN12345678"; null and
        /// empty input come back unchanged.
        /// </summary>
        public static string FormatSerialNumber(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return serialNumber;
            }
            else
            {
                if (serialNumber.Length > 10)
                {
                    return serialNumber.Substring(0, 10);
                }
                else
                {
                    return serialNumber;
                }
            }
        }

        private DeviceClass CreateDeviceClass(HPDevice hpDevice)
        {
            DeviceClass device = new DeviceClass();
            device.SerialNumber = FormatSerialNumber(hpDevice.SerialNumber);
            device.FullSerialNumber = hpDevice.SerialNumber;
            device.ModelName = hpDevice.ModelName;
            device.HostName = hpDevice.HostName;
            device.DeviceUUID = hpDevice.UUId;
            device.IpAddress = hpDevice.IpAddress;
            // Only Network connections are tagged "WSD", and every other value becomes "USB";
            // DeviceType, VidPid and IsDefaultPrinter keep their defaults.
            if (hpDevice.Connection == Ixvevo.PrintScanDoctor.Enums.DeviceConnection.Network)
            {
                device.DetectMethod = "WSD";
            }
            else
            {
                device.DetectMethod = "USB";
            }
            return device;
        }
        #endregion
    }
}
