using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Ixvevo.PrintScanDoctor.Issues.Shared;

namespace Ixvevo.PrintScanDoctor.Issues.Shared
{
    /// <summary>
    /// Finds attached USB devices, keeping one entry per vendor and product id pair for the vendor
    /// id below and skipping entries whose names mark them as non-printers.
    /// </summary>
    public class UsbDeviceProvider
    {
        // HP Vendor id --> 1008 (0x3f0)
        private const uint HPVendorID = 1008;

        /// <summary>
        /// Determines whether the specified device is either a duplicate or invalid for device discovery
        /// </summary>
        /// <param name="deviceList">The device list</param>
        /// <param name="vid">The device vid</param>
        /// <param name="pid">The device pid</param>
        /// <param name="modelName">The device model name</param>
        /// <returns>Indicates whether the specified device is either a duplicate or invalid for device discovery</returns>
        private bool IsDeviceDuplicateOrInvalid(List<Device> deviceList, uint vid, uint pid, string modelName)
        {
            // Returns true when the device must be left out: wrong vendor id, a non-printer model
            // name, or a vendor and product pair already in the list.
            var output = false;

            // Only devices with HP's vendor id are valid
            if (vid != HPVendorID)
            {
                // Vendor id is invalid
                output = true;
                return output;
            }

            // Names with "(" are dropped too, so a model name holding parentheses is never listed
            // even when the vendor id matches.
            if (
                string.IsNullOrEmpty(modelName) ||
                (modelName.ToLower().Contains("root")) ||
                (modelName.ToLower().Contains("keyboard")) ||
                (modelName.ToLower().Contains("mouse")) ||
                (modelName.ToLower().Contains("usb composite device")) ||
                (modelName.ToLower().Contains("usb input device")) ||
                (modelName.ToLower().Contains("usb printing support")) ||
                (modelName.ToLower().Contains("(")) ||
                (modelName.ToLower().Contains("storage"))
               )
            {
                // Model name is either empty or names a device that is not a printer and ignore this device
                output = true;
                return output;
            }

            // A null list holds no devices, so the first valid device is never a duplicate.
            foreach (var device in deviceList ?? Enumerable.Empty<Device>())
            {
                if (device.ProductId == pid && device.VendorId == vid)
                {
                    // Product is a duplicate and ignore this device
                    output = true;
                    break;
                }
            }

            return output;
        }

        /// <summary>
        /// Add a new device to the device list
        /// </summary>
        /// <param name="modelName">The device model name</param>
        /// <param name="deviceID">The device id</param>
        /// <param name="deviceList">The device list</param>
        internal void AddNewDevice(string modelName, string deviceID, ref List<Device> deviceList)
        {
            // Device name and/or device id cannot be NULL
            if (deviceID == null || modelName == null)
            {
                return;
            }

            // If the device list is NULL, create a new instance
            if (deviceList == null)
            {
                deviceList = new List<Device>();
            }

            // These stay zero when the id carries no "vid_" marker, and a zero vendor id then
            // fails the vendor check, so such a device is never added.
            uint vendorID = 0;
            uint productID = 0;
            string vidpidString = null;
            try
            {
                // Retrieve vendor id
                var index1 = deviceID.ToLower().IndexOf("vid_");
                if (index1 != -1)
                {
                    // Four hex digits follow "vid_", so "VID_03F0" gives 0x3F0, which is 1008.
                    vendorID = System.Convert.ToUInt32(deviceID.Substring(index1 + 4, 4), 16);
                }

                // Retrieve product id
                var index2 = deviceID.ToLower().IndexOf("pid_");
                if (index2 != -1)
                {
                    productID = System.Convert.ToUInt32(deviceID.Substring(index2 + 4, 4), 16);
                    // The 17 characters start at "vid_", as in "vid_03f0&pid_1234", so this takes
                    // the vid segment, one separator and the pid segment together.
                    vidpidString = deviceID.Substring(index1, 17);
                }
            }
            catch (System.Exception e)
            {
                // A parse failure is only logged, and any value read before it is kept, so a
                // device can go on to the checks with a product id of zero.
                LoggerUtil.LogException(e);
            }

            // Called even when a parse failed; a device with a bad vendor id is rejected here
            // rather than in the catch block.
            if (!(IsDeviceDuplicateOrInvalid(deviceList, vendorID, productID, modelName)))
            {
                deviceList.Add(
                     new Device
                     {
                         ContainerId = deviceID.ToLower(),
                         FullName = string.Empty,
                         ModelName = modelName,
                         IpAddress = string.Empty,
                         HostName = string.Empty,
                         VidPidString = vidpidString,
                         VendorId = vendorID,
                         ProductId = productID,
                         ConnectionType = DeviceConnectionType.Usb
                     }
                    );
            }
        }
        internal List<Device> GetDiscoveredPrintersList()
        {

            LoggerUtil.LogEntry();
            // Stays null when the query finds nothing valid, so callers can get null rather than
            // an empty list.
            List<Device> deviceList = null;
            // Selects enabled interfaces of the given interface class guid only; disabled
            // interfaces are not enumerated.
            string aqs = "System.Devices.InterfaceClassGuid:=\"{A5DCBF10-6530-11D2-901F-00C04FB951ED}\" AND System.Devices.InterfaceEnabled:=System.StructuredQueryType.Boolean#True";
            Task<DeviceInformationCollection> t = Task.Run(async () => await DeviceInformation.FindAllAsync(aqs, DeviceInfoVocabulary.RequestedUSBDeviceInterfaceAdditionalProperties));
            // Blocks the caller until enumeration finishes, so this method must not be called
            // where blocking matters.
            t.Wait();
            foreach (DeviceInformation deviceInformation in t.Result)
            {
                AddNewDevice(deviceInformation.Name, deviceInformation.Id, ref deviceList);
            }


            LoggerUtil.LogExit();
            return deviceList;
        }
    }
}
