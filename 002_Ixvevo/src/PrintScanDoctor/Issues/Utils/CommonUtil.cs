using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Windows.Devices.Enumeration;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Ixvevo.PrintScanDoctor.Enums;
using Windows.Devices.Enumeration.Pnp;
using System.Net.NetworkInformation;
using Ixvevo.PrintScanDoctor.Helpers;
using Ixvevo.PrintScanDoctor.Issues.Shared;
using Microsoft.Win32;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    static class CommonUtil
    {
        #region Registry read related methods

        /// <summary>
        /// This method reads the corresponding PNPData for the sPrinterName parameter.
        /// </summary>
        /// <param name="strPrinterName">Printer queue name for which data is to be fetched.</param>
        /// <param name="key">Key of the required data.</param>
        /// <returns>Value of the corresponding key</returns>
        internal static string ReadRegistryPnpData(string strPrinterName, string key)
        {
            LoggerUtil.LogEntry("strPrinterName=" + strPrinterName + ", key=" + key, "ReadRegistryPnpData");

            string returnValue = string.Empty;

            // Without a name, the path would point at the Printers key itself, so this returns an
            // empty string instead.
            if (string.IsNullOrEmpty(strPrinterName))
            {
                return returnValue;
            }

            string registryDataPath = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\"
                + strPrinterName + "\\PnPData";

            try
            {
                // Any registry failure is logged and gives an empty string, so a missing value and
                // an error look the same to callers.
                returnValue = RegistryUtil.GetRegistryValue(registryDataPath, key);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "ReadRegistryPnpData");
            }

            LoggerUtil.LogExit(' ', "ReadRegistryPnpData");

            return returnValue;
        }
        /// <summary>
        /// 1) This method returns the hardwareID of the given queue name, from the PNP data in the registry.
        /// 2) If the given queue name is not an LFO queue like "Microsoft print to PDF", this method returns an empty string.
        /// 'GetHardwareId' API is not supported for XPS queues.
        /// </summary>
        /// <param name="strPrinterName">Printer queue name.</param>
        /// <returns>instanceId of the corresponding Ixvevo print queue.</returns>
        internal static string GetHardwareId(string strPrinterName)
        {
            string returnValue = "";
            // Standard OS queues are skipped and get an empty string.
            if (!PrintQueueHelper.IsStandardOSPrintQueue(strPrinterName))
            {
                returnValue = ReadRegistryPnpData(strPrinterName, "HardwareID");
            }

            return returnValue;
        }

        /// <summary>
        /// This method returns the device InstanceID for the given queue name by reading it from the registry.
        /// </summary>
        /// <param name="strPrinterName">Printer queue name.</param>
        /// <returns>instanceId of the corresponding Ixvevo print queue.</returns>
        internal static string GetDeviceInstanceId(string strPrinterName)
        {
            return ReadRegistryPnpData(strPrinterName, "DeviceInstanceId");
        }

        /// <summary>
        /// This method reads the PrintersRregistryData for the sPrinterName parameter.
        /// </summary>
        /// <param name="strPrinterName">Printer queue name for which data is to be fetched.</param>
        /// <param name="key">Key of the required data.</param>
        /// <returns>Value of the corresponding key</returns>
        internal static string ReadPrintersRegistryData(string strPrinterName, string key)
        {
            LoggerUtil.LogEntry("strPrinterName=" + strPrinterName + ", key=" + key, "ReadPrintersRegistryData");

            string returnValue = string.Empty;

            if (string.IsNullOrEmpty(strPrinterName))
            {
                return returnValue;
            }

            string registryDataPath = "HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\"
                + strPrinterName;

            try
            {
                returnValue = RegistryUtil.GetRegistryValue(registryDataPath, key);
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "ReadPrintersRegistryData");
            }

            LoggerUtil.LogExit(' ', "ReadPrintersRegistryData");

            return returnValue;
        }

        /// <summary>
        /// This method gets the printer driver for the given print-queue by looking it up in the registry.
        /// </summary>
        /// <param name="strPrinterName">Printer queue name</param>
        /// <returns>The name of the driver</returns>
        internal static string GetPrinterDriverFromRegistry(string strPrinterName)
        {
            return ReadPrintersRegistryData(strPrinterName, "Printer Driver");
        }

        /// <summary>
        /// This method reads a signle property value of type string from the deviceInfo.Properties dictionary members based on key.
        /// </summary>
        /// <param name="deviceInfo">object of DeviceInformation.</param>
        /// <param name="key">Key of the required data.</param>
        /// <returns>Value of the corresponding key</returns>
        internal static string ReadDeviceInfoPropertyStringValue(DeviceInformation deviceInfo, string key)
        {
            string returnValue = string.Empty;
            object deviceInfoPropertyValue;
            // The value is read whether or not the key exists; a missing key leaves null and gives
            // an empty string.
            deviceInfo.Properties.TryGetValue(key, out deviceInfoPropertyValue);
            if (deviceInfoPropertyValue != null)
            {
                returnValue = deviceInfoPropertyValue.ToString();
            }

            return returnValue;
        }

        #endregion Registry read related methods

        #region PnP data compilation methods     
        /// <summary>
        /// It reads a single property value from properties dictionary of pnpObj of the input instance Id.
        /// </summary>
        /// <param name="pnpObj">Input pnp object</param>
        /// <param name="key">Key of the required data.</param>
        /// <returns>Value of the corresponding key</returns>
        internal static string ReadPnpInfoPropertyStringValue(PnpObject pnpObj, string key)
        {
            string returnValue = string.Empty;
            try
            {
                object pnpInfoPropertyValue;
                pnpObj.Properties.TryGetValue(key, out pnpInfoPropertyValue);
                if (pnpInfoPropertyValue != null)
                {
                    returnValue = pnpInfoPropertyValue.ToString();
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "ReadPnpInfoPropertyStringValue");
                // Throwing e again this way resets its stack trace to this method.
                throw e;
            }
            return returnValue;
        }

        /// <summary>
        /// This method reads a signle property value (of type string[]) of type string from the properties dictionary members of a given pnp object based on key.
        /// This function is required because properties key 'System.Devices.CategoryIds' has list of values to be read whereas other APIs read only single property values as shown above.
        /// </summary>
        /// <param name="pnpObj">Object of PnPObject</param>
        /// <param name="key">Key of the required data.</param>
        /// <returns>Value of the corresponding key</returns>
        internal static string ReadPnpInfoPropertyStringValueArray(PnpObject pnpObj, string key)
        {
            string returnValue = string.Empty;
            try
            {
                object pnpInfoPropertyValue;
                pnpObj.Properties.TryGetValue(key, out pnpInfoPropertyValue);
                if (pnpInfoPropertyValue != null)
                {
                    // A value that is not a string[] gives null here, and the foreach then throws,
                    // which is logged and thrown again. Every item, the last one included, is
                    // followed by a comma, e.g. "a,b,".
                    foreach (var variable in (pnpInfoPropertyValue as string[]))
                    {
                        returnValue = returnValue + variable.ToString() + ",";
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "ReadPnpInfoPropertyStringValueArray");
                throw e;
            }
            return returnValue;
        }
        #endregion PnP data compilation methods

        #region Windows runtime print queue related methods
        /// <summary>
        /// Gets the back support installed queues only (names only).
        /// </summary>
        /// <returns>The backed support queue names.</returns>
        internal static List<string> GetInstalledPrintQueues()
        {
            // The list is created only when the first queue is found, so an empty result comes
            // back as null.
            List<string> queueList = null;

            IEnumerable<PrintQueue> results = GetInstalledPrintQueuesList();
            foreach (PrintQueue foundPrintQueue in results ?? Enumerable.Empty<PrintQueue>())
            {
                queueList = queueList ?? new List<string>();
                queueList.Add(foundPrintQueue.QueueName);
            }

            return queueList;
        }

        /// <summary>
        /// Gets the back support installed queues.
        /// </summary>
        /// <returns>The backed support installed print queues.</returns>
        internal static List<PrintQueue> GetInstalledPrintQueuesList()
        {
            List<PrintQueue> queueList = null;

            try
            {
                // The async WinRT query runs on a pool thread and is waited on synchronously; Wait
                // rethrows failures as an AggregateException, which the catch logs.
                Task<DeviceInformationCollection> task = Task.Run(new Func<Task<DeviceInformationCollection>>(
                    async () =>
                    {
                        // The query is filtered on one device interface class GUID; extra
                        // properties are requested so that the ones read below are filled in.
                        return await DeviceInformation.FindAllAsync("System.Devices.InterfaceClassGuid:=\"{0ecef634-6ef0-472a-8085-5ad023ecbccd}\"", DeviceInfoVocabulary.RequestedPrintQueueAdditionalProperties);
                    }));
                task.Wait();
                IEnumerable<DeviceInformation> results = task.Result;

                // Each DeviceInformation becomes one PrintQueue; properties that are missing
                // become empty strings, never null.
                foreach (DeviceInformation foundPrintQueue in results ?? Enumerable.Empty<DeviceInformation>())
                {
                    queueList = queueList ?? new List<PrintQueue>();

                    string queueInstanceId = ReadDeviceInfoPropertyStringValue(foundPrintQueue, "System.Devices.DeviceInstanceId");
                    string queueContainerId = ReadDeviceInfoPropertyStringValue(foundPrintQueue, "System.Devices.ContainerId");
                    string queueName = ReadDeviceInfoPropertyStringValue(foundPrintQueue, "System.ItemNameDisplay");
                    string driverName = ReadDeviceInfoPropertyStringValue(foundPrintQueue, "System.DeviceInterface.PrinterDriverName");
                    string portName = ReadDeviceInfoPropertyStringValue(foundPrintQueue, "System.DeviceInterface.PrinterPortName");

                    queueList.Add(new PrintQueue()
                    {
                        QueueInstanceId = queueInstanceId,
                        QueueContainerId = queueContainerId,
                        QueueName = queueName,
                        DriverName = driverName,
                        PortName = portName,
                        IsDefault = foundPrintQueue.IsDefault
                    });
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "GetInstalledPrintQueuesList");
            }

            // This returns null, not an empty list, when nothing is found or the query fails, so
            // callers must check for null.
            return queueList;
        }

        /// <summary>
        /// Gets the printer queues list.
        /// This list is more like a cumulation of information put together from more than 1 collection.
        /// </summary>
        /// <returns>The printer queues list.</returns>
        internal static List<PrintQueue> PnPGetInstalledPrintQueuesList()
        {
            List<PrintQueue> queueList = null;
            try
            {
                queueList = GetInstalledPrintQueuesList();
                if (queueList == null)
                {
                    LoggerUtil.LogInfo("GetInstalledPrintQueuesList return null list", "PnPGetInstalledPrintQueuesList");
                    return queueList;
                }
                Task<PnpObjectCollection> task = Task.Run(new Func<Task<PnpObjectCollection>>(
                    async () =>
                    {
                        return await PnpObject.FindAllAsync(PnpObjectType.Device, DeviceInfoVocabulary.RequestedPrintQueuePnPAdditionalProperties, "System.Devices.Parent:~~\"Print\"");
                    }));
                task.Wait();
                IEnumerable<PnpObject> pnpInfoResults = task.Result;

                foreach (PnpObject foundPnPPrintQueue in pnpInfoResults ?? Enumerable.Empty<PnpObject>())
                {
                    string pnpInfonameDisplay = string.Empty;
                    object pnpInfonameDisplayValue;
                    foundPnPPrintQueue.Properties.TryGetValue("{A45C254E-DF1C-4EFD-8020-67D146A850E0},14", out pnpInfonameDisplayValue);
                    if (pnpInfonameDisplayValue != null)
                    {
                        pnpInfonameDisplay = pnpInfonameDisplayValue.ToString();
                    }

                    // PnP devices are joined to interface queues by display name; a device whose
                    // name matches no queue is skipped, and when names repeat only the first queue
                    // gets the details.
                    PrintQueue printQueueData = queueList.FirstOrDefault(qData => qData.QueueName == pnpInfonameDisplay);
                    if (printQueueData != null)
                    {
                        printQueueData.Parent = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "System.Devices.Parent");
                        printQueueData.IsNetworkConnected = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "System.Devices.IsNetworkConnected");
                        // CategoryIds holds several values, so it is read as one comma-joined
                        // string.
                        printQueueData.Category = ReadPnpInfoPropertyStringValueArray(foundPnPPrintQueue, "System.Devices.CategoryIds");
                        printQueueData.Manufacturer = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},13");
                        printQueueData.DriverDate = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},2");
                        printQueueData.DriverVersion = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},3");
                        printQueueData.DriverDesc = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},4");
                        printQueueData.DriverProvider = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},9");
                        printQueueData.DeviceClass = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},9");
                        printQueueData.InstallState = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},36");
                        printQueueData.DeviceHasProblem = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "System.Devices.DeviceHasProblem");
                        printQueueData.NotWorkingProperly = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "System.Devices.NotWorkingProperly");
                        printQueueData.PrinterDriverDirectory = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "System.DeviceInterface.PrinterDriverDirectory");
                        printQueueData.DriverInfName = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},5");
                        printQueueData.MatchingDeviceId = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "{A8B865DD-2E3D-4094-AD97-E593A70C75D6},8");
                        printQueueData.DeviceClassGuid = ReadPnpInfoPropertyStringValue(foundPnPPrintQueue, "{A45C254E-DF1C-4EFD-8020-67D146A850E0},10");
                    }
                }
            }
            catch (Exception e)
            {
                // On failure the partly filled list is still returned.
                LoggerUtil.LogException(e, "", "PnPGetInstalledPrintQueuesList");
            }
            return queueList;
        }

        /// <summary>
        /// Gets the device container properties.
        /// </summary>
        /// <returns>PrintQueue data.</returns>
        /// <param name="printQueueName">Printer queue name</param>
        /// <param name="printQueueList">Optional Print queue list data</param>
        internal static PrintQueue GetDeviceContainerProperties(string printQueueName, List<PrintQueue> printQueueList = null)
        {
            // When the caller gives no list, a new query runs; a null result from it finds no
            // queue.
            printQueueList = printQueueList ?? GetInstalledPrintQueuesList();

            PrintQueue printQueueData = printQueueList?.FirstOrDefault(qData => qData.QueueName == printQueueName);
            if (printQueueData != null)
            {
                Task<PnpObject> task = Task.Run(new Func<Task<PnpObject>>(
                    async () =>
                    {
                        // The container ID read from the interface is used to look up the
                        // container; an empty ID makes CreateFromIdAsync fail, and the error comes
                        // out of Wait.
                        return await PnpObject.CreateFromIdAsync(PnpObjectType.DeviceContainer, printQueueData.QueueContainerId, DeviceInfoVocabulary.RequestedContainerPnpProperties);
                    })
                );
                task.Wait();
                var pnpContainerInfoResult = task.Result;

                if (pnpContainerInfoResult != null)
                {
                    printQueueData.ModelName = ReadPnpInfoPropertyStringValue(pnpContainerInfoResult, "System.Devices.ModelName");
                    // ModelName and DxpModelName are both filled from the same container property.
                    printQueueData.DxpModelName = ReadPnpInfoPropertyStringValue(pnpContainerInfoResult, "System.Devices.ModelName");
                    printQueueData.DxpModelNumber = ReadPnpInfoPropertyStringValue(pnpContainerInfoResult, "System.Devices.ModelNumber");
                }
            }

            return printQueueData;
        }

        /// <summary>
        /// In a given model Name string, extracts only the model number string.
        /// This method looks for an occurence of pattern based match for more than 1 digit substring within the given name 
        /// and hence the format of the given model name should be as in DXP and WNP like below shown examples :
        /// Format : "Product-Name (Model-Number) Product-type (host)" Like : "OfficeJet 250 Mobile All-in-One printer series (Z411_series) [2G0DC-6830C3]"
        /// Format : "Product-Name Model-Number product-type (host)" Like : HP LaserJet Pro P1580 (OCULUS) [88DDD9-839543]"
        /// </summary>
        /// <param name="modelName">Name of the printer model e.g.,: "OfficeJet 250 Mobile All-in-One printer series (Z411_series) [2G0DC-6830C3]" </param>
        /// <param name="excludeAlphaChars">true/false : Whether to exclude alphabets within the extracted model number</param>
        /// <param name="isUSBDevice">true/false : True to specify a device which is USB connected.</param>
        /// <returns>modelNumber</returns>
        internal static string ExtractModelNumber(string modelName, bool excludeAlphaChars = false, bool isUSBDevice = false)
        {
            string modelNumber = string.Empty;
            if (string.IsNullOrEmpty(modelName))
            {
                return modelNumber;
            }
            string modelNameToSearch = modelName;
            // USB device names skip the parenthesis step, so for them the whole name is searched
            // word by word.
            if (!isUSBDevice && modelNameToSearch.Contains("(") && modelNameToSearch.Contains(")"))
            {
                // Splitting on both '(' and ')' puts the text inside the first pair at index 1;
                // for "OfficeJet 250 Mobile All-in-One printer series (Z411_series)
                // [2G0DC-6830C3]" that is "Z411_series", and only that text is then searched for a
                // model number.
                modelNameToSearch = modelNameToSearch.Split(new char[] { '(', ')' })[1];
            }

            // Words are split on single spaces only, and the first word that holds two digits
            // wins; for "HP LaserJet Pro P1580 (OCULUS)" with isUSBDevice set this yields "P1580".
            foreach (string word in modelNameToSearch.Split(' '))
            {
                if (IsModelNumber(word))
                {
                    modelNumber = word;
                    break;
                }
            }
            if (excludeAlphaChars)
            {
                string modelNumberTrimmed = "";
                // Everything from the first hyphen onward is dropped, so "M125RNW-Printer" becomes
                // "M125RNW".
                modelNumber = modelNumber.Split('-')[0];//ex: Trim hyphen (-) with anything followed, stop till print mode type e.g: "M125RNW-Printer"
                // This second split on '-' finds no hyphen left after the first split, so it
                // always returns the value unchanged.
                string modelNumberExcludingType = modelNumber.Split('-')[0];//ex: Exclude alphabetic chars like LAN, CN etc.., e.g: "MFP-M434dw" of "MFP-M434dw-Scanner"
                // Only digits are kept; "M125RNW" becomes "125", and a value with no digits
                // becomes an empty string.
                for (int i = 0; i < modelNumberExcludingType.Length; i++)
                {
                    char ch = modelNumberExcludingType[i];
                    if (char.IsDigit(ch))
                    {
                        modelNumberTrimmed += ch.ToString();
                    }
                }
                modelNumber = modelNumberTrimmed;
            }

            LoggerUtil.LogInfo("modelName=" + modelName + ", modelNumber=" + modelNumber, "ExtractModelNumber");

            return modelNumber;
        }

        /// <summary>
        /// Determines whether the given string is a model number.
        /// The logic which considers the first occurrence of two consecutive digits from the beginning to determine the model number can be extended upon by adding more conditions like
        /// 1) The substring with two contiguous digits must contain alphabet before the second digit occurs.
        /// 2) There must be no spaces in between the contiguous digits.
        /// </summary>
        /// <returns><c>true</c> if it is a model number, <c>false</c>.</returns>
        /// <param name="substring">The substring to verify.</param>
        private static bool IsModelNumber(string substring)
        {
            if (string.IsNullOrEmpty(substring))
            {
                return false;
            }

            // The counter starts again at every non-digit, so only digits in a row count; "A1B2"
            // returns false while "A12" returns true.
            int contiguousDigitsCount = 0;
            foreach (char ch in substring)
            {
                if (char.IsDigit(ch))
                {
                    contiguousDigitsCount++;
                }
                else
                {
                    contiguousDigitsCount = 0;
                }

                // The test runs after every character, so the method returns as soon as the second
                // digit is seen and ignores the rest of the string.
                if (contiguousDigitsCount >= 2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the model name is matching with print queue data.
        /// </summary>
        /// <returns><c>true</c> if is model matching with print queue data the specified queueData modelNameOrNumber; otherwise, <c>false</c>.</returns>
        /// <param name="queueData">Queue data.</param>
        /// <param name="modelNameOrNumber">Printer Model name or model number</param>
        internal static bool IsModelMatchingWithPrintQueueData(PrintQueue queueData, string modelNameOrNumber)
        {
            if (!string.IsNullOrEmpty(modelNameOrNumber))
            {
                // There is a possibility that the queueData.QueueName is empty, which will make queueData.QueueName.Contains(modelNameOrNumber) = false
                // So its unlikely that queueData.QueueName.Contains(modelNameOrNumber) == true if queueData.QueueName is empty.
                // Similar for the Driver data.
                if (queueData.QueueName.Contains(modelNameOrNumber) || queueData.DriverName.Contains(modelNameOrNumber))
                {
                    LoggerUtil.LogInfo("Queue name/Driver name matching with Model name. modelNameOrNumber=" + modelNameOrNumber, "IsModelMatchingWithPrintQueueData");
                    return true;
                }
            }
            LoggerUtil.LogInfo("Queue name/Driver name not matching with model name. modelNameOrNumber=" + modelNameOrNumber, "IsModelMatchingWithPrintQueueData");
            return false;
        }

        /// <summary>
        /// Determines whether the model number is matching with Dxp model name.
        /// </summary>
        /// <returns><c>true</c> if is model number matching with Dxp model name the specified queueData modelName; otherwise, <c>false</c>.</returns>
        /// <param name="queueData">Queue data.</param>
        /// <param name="modelName">Printer Model name</param>
        internal static bool IsModelNumberMatchingWithDxpModelName(PrintQueue queueData, string modelName)
        {
            string modelNumber = ExtractModelNumber(modelName);
            // An empty extracted number never matches, even though every string contains the empty
            // string. DxpModelNumber must not be null, and it is set only after
            // GetDeviceContainerProperties has run.
            if (!string.IsNullOrEmpty(modelNumber) && queueData.DxpModelNumber.Contains(modelNumber))
            {
                LoggerUtil.LogInfo("Print Queue Dxp Model number matching with model number. modelNumber=" + modelNumber, "IsModelNumberMatchingWithDxpModelName");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the Trimmed Model Number is matching with print queue data.
        /// </summary>
        /// <returns><c>true</c> if is trimmed model number matching with print queue data the specified queueData modelName; otherwise, <c>false</c>.</returns>
        /// <param name="queueData">Queue data.</param>
        /// <param name="modelName">Printer Model name</param>
        internal static bool IsTrimmedModelNumberMatchingWithPrintQueueData(PrintQueue queueData, string modelName)
        {
            // With excludeAlphaChars set, only the digits are compared, so "MFP-M434dw" is reduced
            // to "434" and matches any field that contains "434".
            string trimmedModelNumber = ExtractModelNumber(modelName, true);
            if (!string.IsNullOrEmpty(trimmedModelNumber))
            {
                // There is a possibility that the queueData.QueueName is empty, which will make queueData.QueueName.Contains(modelNumber) = false
                // So its unlikely that queueData.QueueName.Contains(modelNumber) == true if queueData.QueueName is empty.
                // Similar for the Driver and dxp data.
                if (queueData.QueueName.Contains(trimmedModelNumber) || queueData.DriverName.Contains(trimmedModelNumber) || queueData.DxpModelNumber.Contains(trimmedModelNumber))
                {
                    LoggerUtil.LogInfo("Trimmed model number matching with Queue data. trimmedModelNumber=" + trimmedModelNumber, "IsTrimmedModelNumberMatchingWithPrintQueueData");
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Portrelated methods

        /// <summary>
        /// Gets the formatted ipv6 address. Input string can be raw ip as well as string containing "[]".
        /// This method need to be called before using IPV6 with colons to create and communicate following requests:
        /// GET ParamRequest
        /// POST ParamRequest
        /// Sending RAW File Request
        /// Sending PDL Like File Request
        /// </summary>
        /// <param name="rawIpv6Address">Raw ipv6 address.</param>
        internal static string GetFormattedIpv6Address(string rawIpv6Address)
        {
            // Only the text after the first '[' is kept, and then only the text before the first
            // ']', so "[fe80::1%12]:631" becomes "fe80::1%12" before the zone step.
            if (rawIpv6Address.Contains('['))
            {
                rawIpv6Address = rawIpv6Address.Split('[')[1];
            }
            if (rawIpv6Address.Contains(']'))
            {
                rawIpv6Address = rawIpv6Address.Split(']')[0];
            }
            // The zone suffix after '%' is dropped, so "fe80::1%12" becomes "fe80::1".
            if (rawIpv6Address.Contains('%'))    // Some Ipv6 Addresses comes with a suffix
            {
                rawIpv6Address = rawIpv6Address.Split('%')[0];
            }
            // The result is always wrapped in brackets, so "fe80::1" becomes "[fe80::1]". A null
            // input throws at the first Contains.
            return "[" + rawIpv6Address + "]";
        }

        #endregion Port related methods

        #region New logic for issue detection

        /// <summary>
        /// This parses "Model (hostname.local)" or "Model [mdns-host]" into a model name and
        /// hostnames; for any other format, and for null or empty input, all three values come back
        /// empty.
        /// </summary>
        internal static string ExtractModelNameAndHostName(string deviceFullName, out string hostname, out string mdnsHostname)
        {
            string modelName = "";
            hostname = "";
            mdnsHostname = "";

            if (string.IsNullOrEmpty(deviceFullName))
            {
                return modelName;
            }

            if (deviceFullName.Contains("("))   // Format : Model Name (hostname.local)
            {
                char[] delimiters = { '(', ')' };

                string[] tokens = deviceFullName.Split(delimiters);
                try
                {
                    // Only the part before the first dot is kept as the hostname, so
                    // "office.local" becomes "office".
                    hostname = tokens[1].Trim().Split('.')[0];
                    modelName = tokens[0].Trim();
                    // The two parts are told apart only by length: the shorter part is taken as
                    // the hostname. This means a hostname longer than the model name ends up in
                    // the model name.
                    if (hostname.Length > modelName.Length)    // Some devices are returning model (hostname) and some others hostname(model). Adding this code to fix that
                    {
                        string tempString = hostname;
                        hostname = modelName;
                        modelName = tempString;
                    }
                }
                catch (Exception e)
                {
                    LoggerUtil.LogException(e, "", "ExtractModelNameAndHostName");
                }
            }
            else if (deviceFullName.Contains("["))  // Format: Model Name [Mdns-Hostname]
            {
                char[] delimiters = { '[', ']' };

                string[] tokens = deviceFullName.Split(delimiters);
                try
                {
                    // In the bracket format the hostname output stays empty and only mdnsHostname
                    // is set.
                    modelName = tokens[0].Trim();
                    mdnsHostname = tokens[1].Trim();
                }
                catch (Exception e)
                {
                    LoggerUtil.LogException(e, "", "ExtractModelNameAndHostName");
                }
            }

            return modelName;
        }

        /// <summary>
        /// Call this method when Windows returns auto generated queue name while printing (or check print capability) to a network device. Example queue name: OfficeJet 6700 (Halley)
        /// The device name within the parentheses is extracted and returned when an installed queue name contains it.
        /// </summary>
        /// <returns>The matching mopria queueData.</returns>
        /// <param name="queueName">Queue name.</param>
        internal static string GetMatchingMopriaQueueModelName(string queueName)
        {
            string matchingMopriaQueueModelName = null;
            char opening = '(';
            char closing = ')';
            // The queue list is fetched before the null check on queueName, so the lookup runs
            // even for null input. A null queueName then throws inside the try and gives back
            // null.
            List<string> installedQueues = PrintScanDoctor.GetInstalledPrintQueues();
            try
            {
                if (queueName.Contains(opening) && queueName.Contains(closing))
                {
                    // The text between the first '(' and ')' is the device name; for "OfficeJet
                    // 6700 (Halley)" this is "Halley".
                    string deviceName = queueName.Split(new char[] { opening, closing })[1].Trim();

                    foreach (var qName in installedQueues)
                    {
                        // The first installed queue that contains the device name wins, and the
                        // device name itself is returned, not that queue's name. If the installed
                        // list is null, the NullReferenceException is caught and the result is
                        // null.
                        if (qName.Contains(deviceName))
                        {
                            matchingMopriaQueueModelName = deviceName;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "GetMatchingMopriaQueueModelName");
            }
            return matchingMopriaQueueModelName;
        }

        /// <summary>
        /// Format Mac Address method with hyphinated Mac addree (n)
        /// </summary>
        /// <returns> the value of type string ex:7C-1E-51-03 </returns>
        /// <param name="MacAddress">the raw address ex: 7C1E5103  </param>
        internal static string FormatMacAddress(string MacAddress)
        {
            string macFormattedAddress = "";
            if (!string.IsNullOrEmpty(MacAddress))
            {
                // A hyphen goes before every even index after 0, so "7C1E5103" becomes
                // "7C-1E-51-03"; an odd-length input ends with a single character after the last
                // hyphen.
                macFormattedAddress = new string(MacAddress.Select((x, i) => i > 0 && i % 2 == 0 ? new char[] { '-', x } : new char[] { x })
                    .SelectMany(x => x).ToArray());
            }

            return macFormattedAddress;
        }

        /// <summary>
        /// This returns true only if the IPv6 neighbor is found on every adapter that is up and has
        /// no "virtualbox" in its name. It stops at the first adapter that lacks it. With no
        /// qualifying adapters, or on an exception, it returns false.
        /// </summary>
        internal static bool IsIpv6ExistingInRoutingTable(string ipOrHostName)
        {
            LoggerUtil.LogEntry(' ', "IsIpv6ExistingInRoutingTable");
            string ipv6, macAddress;
            // We need to fetch Ipv6 and MAC address only when this method has been called from NetworkPrinting folder (partially opened item)
            PortUtil.GetIPV6AddressAndMacAddress(ipOrHostName, out ipv6, out macAddress);
            bool result = false;
            try
            {
                List<NetworkInterface> networkInterfaceDetailsList = new List<NetworkInterface>();
                GetAllIPV6WirelessAndNetworkAdapters(networkInterfaceDetailsList);
                // The list is created right above and cannot be null here, because the helper's
                // catch only nulls its own parameter copy. The else branch therefore never runs.
                if (networkInterfaceDetailsList != null)
                {
                    LoggerUtil.LogEntry("ipOrHostName=" + ipOrHostName, "IsIpv6ExistingInRoutingTable");
                    foreach (NetworkInterface nwAdapter in networkInterfaceDetailsList)
                    {
                        if ((nwAdapter.OperationalStatus == OperationalStatus.Up) && !nwAdapter.Name.ToLower().Contains("virtualbox"))
                        {
                            // The command text keeps a single space before the address here but
                            // two spaces in CheckAndAddIpv6DetailsToRoutingTable; whether the
                            // netsh-style text is parsed the same way is up to PrintUtil.
                            result = PrintUtil.IsIPV6AlreadyExistinginRoutingTable("interface ipv6 show neighbors \"" + nwAdapter.Name + "\" "
                          + ipv6);

                            if (!result)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "", "IsIpv6ExistingInRoutingTable");
            }
            return result;
        }

        /// <summary>
        /// A neighbor entry is added for every qualifying adapter that lacks one, and the fix
        /// result is recorded on the issue for each. Only the last adapter's add result is
        /// returned. If every adapter already has the entry, this returns false.
        /// </summary>
        internal static bool CheckAndAddIpv6DetailsToRoutingTable(Issue issue, string ipOrHostName, DiagnosticsData diagnosticsData)
        {
            // We need to fetch Ipv6 and MAC address only when this method has been called from NetworkPrinting folder (partially opened item)
            string ipv6, macAddress;
            PortUtil.GetIPV6AddressAndMacAddress(ipOrHostName, out ipv6, out macAddress);
            bool result = false;
            try
            {
                List<NetworkInterface> networkInterfaceDetailsList = new List<NetworkInterface>();
                GetAllIPV6WirelessAndNetworkAdapters(networkInterfaceDetailsList);
                if (networkInterfaceDetailsList != null)
                {
                    foreach (NetworkInterface nwAdapter in networkInterfaceDetailsList)
                    {
                        if ((nwAdapter.OperationalStatus == OperationalStatus.Up) && !nwAdapter.Name.ToLower().Contains("virtualbox") && !PrintUtil.IsIPV6AlreadyExistinginRoutingTable("interface ipv6 show neighbors \"" + nwAdapter.Name + "\"  "
                                + ipv6))
                        {
                            // Without a MAC address no neighbor entry can be built, so the fix is
                            // recorded as failed and the record is marked dev-only.
                            if (!string.IsNullOrEmpty(macAddress))
                            {
                                // "store=persistent" keeps the neighbor entry across restarts
                                // instead of only for the current session.
                                result = PrintUtil.AddIPV6DetailsToRoutingTableAsync("interface ipv6 add neighbors \"" + nwAdapter.Name + "\"  "
                                        + ipv6 + " " + macAddress + " store=persistent");

                                issue.UpdateFixResultInfo(result, DetectedProblemId.GroupKeyFailure,
                                    FixActionId.AddIPV6ToRoutingTablePermanently);
                                if (!result)
                                {
                                    diagnosticsData.DevOnlyRecord = true;
                                }
                            }
                            else
                            {
                                issue.UpdateFixResultInfo(false, DetectedProblemId.GroupKeyFailure,
                                    FixActionId.GroupKeyFailureMacAddressUnavailable);
                                diagnosticsData.DevOnlyRecord = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex, "", "CheckAndAddIpv6DetailsToRoutingTable");
            }
            return result;
        }

        /// <summary>
        /// This fills the caller's list in place with Ethernet or wireless adapters that support
        /// IPv6, leaving out VirtualBox, Bluetooth and Wi-Fi Direct adapters. An exception leaves
        /// whatever was added so far.
        /// </summary>
        private static void GetAllIPV6WirelessAndNetworkAdapters(List<NetworkInterface> networkInterfaceDetailsList)
        {
            LoggerUtil.LogEntry(' ', "GetAllIPV6WirelessAndNetworkAdapters");
            try
            {

                NetworkInterface[] nwInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                if (nwInterfaces != null)
                {
                    foreach (NetworkInterface nwInterface in nwInterfaces)
                    {
                        LoggerUtil.LogEntry("nwInterfaces available", "GetAllIPV6WirelessAndNetworkAdapters");
                        if (nwInterface.Supports(NetworkInterfaceComponent.IPv6))
                        {
                            string networkInterfaceType = nwInterface.NetworkInterfaceType.ToString();
                            LoggerUtil.LogEntry("networkInterfaceType=" + networkInterfaceType, "GetAllIPV6WirelessAndNetworkAdapters");
                            if (!string.IsNullOrEmpty(networkInterfaceType))
                            {
                                networkInterfaceType = networkInterfaceType.ToLower();
                                // The check is a substring test on the enum name, so every
                                // Ethernet-family type such as "Ethernet3Megabit" is kept as well
                                // as "Wireless80211". The VirtualBox name filter applies only to
                                // the wireless branch.
                                if (networkInterfaceType.Contains("ethernet") ||
                                    (networkInterfaceType.Contains("wireless") && !nwInterface.Name.ToLower().Contains("virtualbox")))
                                {
                                    // Neither Loopback nor Tunnel contains "ethernet" or
                                    // "wireless", so this check never rejects an adapter that
                                    // reached it.
                                    if (nwInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                       nwInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                                    {
                                        string description = nwInterface.Description.ToLower();
                                        if (!description.Contains("bluetooth") && !description.Contains("wi-fi direct"))
                                        {
                                            networkInterfaceDetailsList.Add(nwInterface);
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // This assignment changes only the local parameter; the caller's list is kept as
                // it was.
                networkInterfaceDetailsList = null;
                LoggerUtil.LogException(ex, "", "GetAllIPV6WirelessAndNetworkAdapters");
            }
        }

        /// <summary>
        /// Call this method when Mopria Printing fails with both Modern and Desktop API. In such cases, we need to send the proper print request with the device name e.g: OfficeJet 6700
        /// and not with the exact device full name e.g: OfficeJet 6700 (Halley)
        /// </summary>
        /// <returns>The matching mopria queue.</returns>
        /// <param name="queueName">Queue name.</param>
        internal static string GetMatchingMopriaQueue(string queueName)
        {
            string matchingMopriaQueueName = null;
            char opening = '(';
            char closing = ')';
            List<string> installedQueues = PrintScanDoctor.GetInstalledPrintQueues();
            try
            {
                // A null queueName throws here and is caught, giving back null. Without both
                // parentheses, no match is tried.
                if (queueName.Contains(opening) && queueName.Contains(closing))
                {
                    string deviceName = queueName.Split(new char[] { opening, closing })[1].Trim();

                    foreach (string qName in installedQueues)
                    {
                        // This is a case-sensitive substring match, and the first installed queue
                        // in list order wins, so a short device name can match an unrelated queue.
                        if (qName.Contains(deviceName))
                        {
                            matchingMopriaQueueName = qName;
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "GetMatchingMopriaQueue");
            }
            return matchingMopriaQueueName;
        }

        #endregion New logic for issue detection

        /// <summary>
        /// Tells if a print queue is valid and installed
        /// </summary>
        /// <param name="requestedQueueName">queue name</param>
        /// <returns>true if valid queue, false otherwise</returns>
        internal static bool IsValidPrintQueue(string requestedQueueName)
        {
            bool validQueue = false;

            if (string.IsNullOrEmpty(requestedQueueName))
            {
                return validQueue;
            }

            IEnumerable<string> queues = PrintScanDoctor.GetInstalledPrintQueues();
            foreach (var queueName in queues ?? Enumerable.Empty<string>())
            {
                if (queueName.Equals(requestedQueueName))   // Exact match
                {
                    validQueue = true;
                    break;
                }
            }

            return validQueue;
        }

        /// <summary>
        /// Tells if a print queue is valid and installed
        /// </summary>
        /// <param name="psdrTestRequest">Object representing a PSDR request to test if a printing device works correctly</param>
        /// <returns>true if valid queue, false otherwise</returns>
        internal static bool IsValidPrintQueue(PsdrTestRequest psdrTestRequest)
        {
            string requestedQueueName = psdrTestRequest?.PrintQueueName;

            // First, try the present queue name in the request
            if (IsValidPrintQueue(requestedQueueName))
            {
                return true;
            }

            // Try to find a possible match
            string matchingMopriaQueueName = GetMatchingMopriaQueue(requestedQueueName);
            if (matchingMopriaQueueName != null)
            {
                // Correct the queue name in the original request
                LoggerUtil.LogInfo("Updating print queue name in the request from " + psdrTestRequest.PrintQueueName + " to " + matchingMopriaQueueName, "IsValidPrintQueue");
                // The request is changed in place, so callers then see the installed queue name
                // rather than the one they sent.
                psdrTestRequest.PrintQueueName = matchingMopriaQueueName;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Extract hostname from Model name.
        /// A Model Name = Some (dnssd.hostname). 
        /// For v1 sockets based printing, we need only hostname to proceed with printing operation
        /// </summary>
        /// <param name="modelName"> Mode; Name = Some (dnsSD-hostname), 
        /// Some = Model Name 
        /// dnssd.local. = hostname
        /// </param>
        /// <returns>hostName - the text within parentheses before the first space or dot, or the text within brackets</returns>
        internal static string ExtractHostNameFromModelName(string modelName)
        {
            LoggerUtil.LogEntry("modelName=" + modelName, "ExtractHostNameFromModelName");
            string hostName = string.Empty;
            if (string.IsNullOrEmpty(modelName))
            {
                return hostName;
            }
            if (modelName.Contains("(") && modelName.Contains(")"))
            {
                char[] delimiters = { ' ', '.' };

                // When parentheses are present, the hostname is the text within them before the
                // first space or dot, so "Model (host.local)" gives "host".
                hostName = modelName.Split('(', ')')[1].Trim().Split(delimiters)[0];
            }
            else if (modelName.Contains("[") && modelName.Contains("]"))
            {
                char[] delimiters = { '[', ']' };

                // Index 1 is the text between the first '[' and the next ']'.
                hostName = modelName.Split(delimiters)[1].Trim();
            }

            LoggerUtil.LogExit("hostName=" + hostName, "ExtractHostNameFromModelName");

            return hostName;
        }

        /// <summary>
        /// Tries to delete given folder name from the Temp directory.
        /// </summary>
        /// <param name="folderName">Name of the folder.</param>
        internal static void TryDeleteFolderFromTempDirectory(string folderName)
        {
            LoggerUtil.LogEntry(' ', "TryDeleteFolderFromTempDirectory");
            bool deleteResult = false;
            try
            {
                // Plain concatenation works because Path.GetTempPath ends with a directory
                // separator. An empty folderName would point at the temp folder itself and delete
                // it recursively.
                string folderPath = Path.GetTempPath() + folderName;
                if (Directory.Exists(folderPath))
                {
                    Directory.Delete(folderPath, true);
                    deleteResult = true;
                }
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "TryDeleteFolderFromTempDirectory");
            }
            LoggerUtil.LogExit($"Folder delete operation was {deleteResult}", "TryDeleteFolderFromTempDirectory");
        }

        /// <summary>
        /// Tries to delete a file of the given path.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        internal static void TryDeleteFileFromTempDirectory(string fileName)
        {
            LoggerUtil.LogEntry(' ', "TryDeleteFileFromTempDirectory");
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return;
            }
            bool deleteResult = false;
            try
            {
                // File.Delete does not throw when the file is missing, so the result is logged as
                // true even when nothing was there.
                File.Delete(fileName);
                deleteResult = true;
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "TryDeleteFileFromTempDirectory");
            }
            LoggerUtil.LogExit($"File delete operation was {deleteResult} for {fileName}", "TryDeleteFileFromTempDirectory");
        }

        /// <summary>
        /// Extracts the archive.
        /// </summary>
        /// <returns>The archive.</returns>
        /// <param name="archiveFileName">Archive file name.</param>
        /// <param name="destinationFolder">We always extract to temp folder hence considering parameter is redundant. But still its keep here for later development flexibility</param>
        internal static bool ExtractArchive(string archiveFileName, out string destinationFolder)
        {
            LoggerUtil.LogEntry(' ', "ExtractArchive");
            var isExtracted = true;
            destinationFolder = string.Empty;
            try
            {
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(archiveFileName);
                // For a name with no base, such as ".zip", nothing is extracted, yet the method
                // still returns true with an empty destinationFolder.
                if (!string.IsNullOrEmpty(fileNameWithoutExtension))
                {
                    // Any earlier extraction under the same name is removed first, because
                    // ZipFile.ExtractToDirectory throws if a file it would write already exists.
                    TryDeleteFolderFromTempDirectory(fileNameWithoutExtension);

                    destinationFolder = GetTempFolderPath() + fileNameWithoutExtension;

                    ZipFile.ExtractToDirectory(archiveFileName, destinationFolder);
                }
            }
            catch (Exception e)
            {
                // This flag is never returned, because the exception is thrown again with context
                // added; callers see either true or an exception.
                isExtracted = false;
                throw LoggerUtil.AddErrorContext(e, "ExtractArchive");
            }
            LoggerUtil.LogExit($"isExtracted :  {isExtracted}", "ExtractArchive");
            return isExtracted;
        }

        /// <summary>
        /// Gets the temp folder path.
        /// </summary>
        /// <returns>The temp folder path.</returns>
        internal static String GetTempFolderPath()
        {
            return Path.GetTempPath();
        }

        internal static string _GetInternalErrorString(Exception e, string internalErrorKey)
        {
            string retValue = "";

            if (e.Data.Count > 0)
            {
                foreach (System.Collections.DictionaryEntry de in e.Data)
                {
                    // If several keys match, the last one wins; the key is compared by its
                    // ToString text, case-sensitively.
                    if (de.Key.ToString().Equals(internalErrorKey))
                    {
                        retValue = de.Value.ToString();
                    }
                }
            }

            // The HRESULT is shown in hex with the message, for example "[0x80070005:Access is
            // denied.]", and is added after any value found in Data.
            retValue = retValue + "[0x" + e.HResult.ToString("X") + ":" + e.Message + "]";
            return retValue;
        }

        internal static string GetInternalErrorString(Exception ex, string internalErrorKey)
        {
            LoggerUtil.LogEntry(' ', "GetInternalErrorString");
            string retValue = "";

            if (ex is AggregateException)
            {
                // Flatten unwraps nested AggregateExceptions, so each leaf exception adds its own
                // bracketed part to one combined string.
                foreach (Exception innerException in (ex as AggregateException).Flatten().InnerExceptions)
                {
                    retValue = retValue + _GetInternalErrorString(innerException, internalErrorKey);
                }
            }
            else
            {
                retValue = retValue + _GetInternalErrorString(ex, internalErrorKey);
            }

            LoggerUtil.LogExit("Return Value : " + retValue, "GetInternalErrorString");
            return retValue;
        }

        /// <summary>
        /// Return the middle string for the given start and end substring bounds
        /// </summary>
        /// <param name="fullString">Full string.</param>
        /// <param name="startString">start substring.</param>
        /// <param name="endString">end substring</param>
        internal static string TryGetSubstring(string fullString, string startString, string endString)
        {
            string substring = "";
            try
            {
                // If startString is missing, IndexOf returns -1 and start becomes
                // startString.Length - 1, so the cut begins near the start of the string.
                int start = fullString.IndexOf(startString) + startString.Length;
                int end = fullString.IndexOf(endString);

                // If endString is missing or comes before start, the length is negative and
                // Substring throws; this is caught and gives an empty string. endString is
                // searched from index 0, so it must not also appear before startString.
                substring = fullString.Substring(start, end - start);
            }
            catch (Exception)
            {
                // Not important so that no need to add any log. Let it ignore silently.
            }
            return substring;
        }

        public static string ReadWMIPropertyValue(string propertyValue, string wmiQuery)
        {
            LoggerUtil.LogEntry(' ', "ReadWMIPropertyValue");
            string result = "";

            // Waiting on Task.Run keeps the async WMI call off the caller's synchronization
            // context, so the blocking wait cannot deadlock on it; faults come out wrapped in an
            // AggregateException.
            Task<string> task = Task.Run(async () => await PsdrHelper.GetWMIPropertyValue(propertyValue, wmiQuery));
            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit("result=" + result, "ReadWMIPropertyValue");
            return result;
        }

        internal static string ReadSystemUUID()
        {
            LoggerUtil.LogEntry(' ', "ReadSystemUUID");
            // "unknown" is returned when the WMI read throws, so callers always get a non-empty
            // placeholder on failure.
            string systemUUID = "unknown";
            try
            {
                systemUUID = ReadWMIPropertyValue("UUID", "SELECT * FROM Win32_ComputerSystemProduct");
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "ReadSystemUUID");
                systemUUID = "unknown";
            }
            LoggerUtil.LogExit(' ', "ReadSystemUUID");
            return systemUUID;
        }

        internal static string ReadSystemOSName()
        {
            LoggerUtil.LogEntry(' ', "ReadSystemOSName");
            string osName = "unknown";
            try
            {
                osName = ReadWMIPropertyValue("Caption", "SELECT * FROM Win32_OperatingSystem");
            }
            catch (Exception e)
            {
                LoggerUtil.LogException(e, "", "ReadSystemOSName");
                osName = "unknown";
            }
            LoggerUtil.LogExit(' ', "ReadSystemOSName");
            return osName;
        }
    }
}
