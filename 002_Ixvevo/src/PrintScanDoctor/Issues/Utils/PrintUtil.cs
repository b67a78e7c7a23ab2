/*
 * Wraps the asynchronous PsdrHelper printer operations in synchronous methods, each starting the
 * helper call on the thread pool with Task.Run, blocking on Wait and returning the Result, with
 * LoggerUtil entry and exit logging around it. Higher-level methods build on these wrappers.
 * GetPrintQueueInfo turns the JObject from GetPrinterInfo into an Enums.PrintQueueInfo, and the
 * port methods filter the JArray from GetPrinterPortsList. The Check methods test bits of the
 * queue status, send ClearPrintJobs through SetPrinterInfo and may poll the queue again. No state
 * is kept between calls, so every query goes back to PsdrHelper, and the polling methods block the
 * caller for up to five waits of 5000 ms.
 */
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;
using Ixvevo.PrintScanDoctor.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    /// <summary>
    /// Static and without fields; every public method blocks until its helper task finishes, so a
    /// call from a UI or other single-threaded context stalls that thread for the whole printer
    /// operation.
    /// </summary>
    internal static class PrintUtil
    {
        /// <summary>
        /// Set SetPrinterInfo
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <param name="command">print command</param>
        /// <returns>true/false</returns>
        public static bool SetPrinterInfo(string printQueueName, Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums.PrintCommands command)
        {
            // Shared command path for ClearPrintJobs, SetPrinterStateOnline and
            // SetPrinterStateResume, which differ only in the PrintCommands value forwarded to
            // PsdrHelper.SetPrinterInfoAsync.
            LoggerUtil.LogEntry($"printQueueName={printQueueName}, command={command}");

            bool result = false;

            // Running the helper inside Task.Run lets its awaits continue on pool threads, so the
            // Wait below does not block on a continuation that needs the caller's synchronization
            // context; the same pattern repeats in each wrapper below.
            var task = Task.Run(async () => await PsdrHelper.SetPrinterInfoAsync(printQueueName, command));

            // If the helper throws, Wait rethrows it wrapped in an AggregateException, and with no
            // catch here the exception reaches the caller instead of producing false.
            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Clear first print job in the print queue
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <returns>True/False</returns>
        public static bool ClearFirstPrintJobInQueue(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            bool result = false;

            // Calls the same helper as CheckAgeOfFirstPrintJobinQueue and returns its bool
            // unchanged; this method sends no separate clear command.
            var task = Task.Run(async () => await PsdrHelper.CheckAgeOfFirstPrintJobInErrorStateAsync(printQueueName));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Create tcp/ip port
        /// </summary>
        /// <param name="portName">port name</param>
        /// <param name="ipAddress">ip address</param>
        /// <returns>True/False</returns>
        public static bool CreateTcpIpPort(string portName, string ipAddress)
        {
            LoggerUtil.LogEntry($"portName={portName}, ipAddress={ipAddress}");

            bool result = false;

            // The port name and address are forwarded without any validation, and the returned
            // bool is whatever the helper reports.
            var task = Task.Run(async () => await PsdrHelper.CreateTcpIpPortAsync(portName, ipAddress));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");
            return result;
        }

        /// <summary>
        /// Get the printer information based on printer name
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <returns>printer information</returns>
        public static JObject GetPrinterInfo(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);
            JObject printerInfo = null;

            // The JObject comes straight from the helper and may be null; IsRoamQueue and
            // GetPrintQueueInfo read fields from it without a null check.
            var task = Task.Run(async () => await PsdrHelper.GetPrinterInfoAsync(printQueueName));
            task.Wait();
            printerInfo = task.Result;

            LoggerUtil.LogExit($"printerInfo={printerInfo}");
            return printerInfo;
        }

        /// <summary>
        /// Get print queue informations
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <returns>print queue information</returns>
        internal static Enums.PrintQueueInfo GetPrintQueueInfo(string printQueueName)
        {
            // Created before the try so that a failure part way through still returns an object,
            // with the fields read before the failure filled in and the rest left as constructed.
            Enums.PrintQueueInfo printQueueInfo = new Enums.PrintQueueInfo();
            try
            {
                // If GetPrinterInfo returns null, the first Value call throws, the catch below
                // logs it and the unfilled PrintQueueInfo is returned.
                var printerInfo = GetPrinterInfo(printQueueName);
                printQueueInfo.PrinterName = printerInfo.Value<string>("printerName");
                printQueueInfo.portName = printerInfo.Value<string>("portName");
                printQueueInfo.driverName = printerInfo.Value<string>("driverName");
                // status is kept as an int bit mask; CheckAndClearAllPrintJobs,
                // CheckAgeAndClearPrintJobs and the offline polling method each test single bits
                // of it.
                printQueueInfo.jobsCount = printerInfo.Value<int>("jobs");
                printQueueInfo.status = printerInfo.Value<int>("status");
                printQueueInfo.attributes = printerInfo.Value<int>("attributes");
                printQueueInfo.isRoamQueue = printerInfo.Value<bool>("isRoamQueue");
                // Every '#' is removed from the stored port name, so 'A#B' becomes 'AB'. A missing
                // key gives null from Value<string>, and Replace on null throws, which ends the
                // fill at this field.
                printQueueInfo.roamQueuePortName = printerInfo.Value<string>("roamQueuePortName").Replace("#", "");

                printQueueInfo.printerOfflineFixPortName = printerInfo.Value<string>("printerOfflineFixPortName").Replace("#", "");
                // Unlike the two port names, the success and run-count strings keep their '#', the
                // separator that the SetPrinterDiagonoseAndFix methods place between count and
                // date.
                printQueueInfo.diagonoseAndFixSuccessInfo = printerInfo.Value<string>("diagonoseAndFixSuccessInfo");

                printQueueInfo.diagonoseAndFixRunCountInfo = printerInfo.Value<string>("diagonoseAndFixRunCountInfo");
                // JObject key lookup is case-sensitive, so the capitalised key is a separate entry
                // and is read only when the lower-case one is absent or empty.
                if (string.IsNullOrEmpty(printQueueInfo.diagonoseAndFixRunCountInfo))
                {
                    //Get from roaming profiles in 2008 to 2012 R2 OS versions.
                    printQueueInfo.diagonoseAndFixRunCountInfo = printerInfo.Value<string>("DiagonoseAndFixRunCountInfo");
                }

            }
            catch (Exception ex)
            {
                // Exceptions stop here, so callers cannot tell a failed query from a queue whose
                // fields really are zero or null.
                LoggerUtil.LogException(ex);
            }

            return printQueueInfo;
        }

        /// <summary>
        /// Check the print queue is roam queue or not
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <param name="portName">port name</param>
        /// <returns>True/False</returns>
        public static bool IsRoamQueue(string printQueueName, out string portName)
        {
            LoggerUtil.LogEntry("printQueueName =" + printQueueName);

            bool isRoamQueue = false;
            // Set before the branch so the out parameter has a value on every path, including the
            // one that skips the query.
            portName = "";

            // Queues that PrintQueueHelper reports as standard OS queues are never queried and
            // always come back as not roaming with an empty port name.
            if (!PrintQueueHelper.IsStandardOSPrintQueue(printQueueName))
            {
                var printerInfo = GetPrinterInfo(printQueueName);
                isRoamQueue = printerInfo.Value<bool>("isRoamQueue");
                // Unlike GetPrintQueueInfo, the port name is returned as stored with any '#' kept,
                // and a null JObject throws straight to the caller since this method has no catch.
                portName = printerInfo.Value<string>("roamQueuePortName");
            }

            LoggerUtil.LogExit($"isRoamQueue={isRoamQueue}, portName={portName}");
            return isRoamQueue;
        }

        /// <summary>
        /// Clear all print jobs
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <returns>True/False</returns>
        public static bool ClearPrintJobs(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            // Goes through SetPrinterInfo, so helper exceptions propagate;
            // CheckAndClearAllPrintJobs and CheckAgeAndClearPrintJobs call this inside their own
            // try blocks.
            bool result = SetPrinterInfo(printQueueName, Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums.PrintCommands.ClearPrintJobs);

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Check age of first print job in the queue
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <returns>True/False</returns>
        public static bool CheckAgeOfFirstPrintJobinQueue(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            // The bool comes from the helper unchanged; CheckAgeAndClearPrintJobs clears jobs only
            // when it is true.
            var task = Task.Run(async () => await PsdrHelper.CheckAgeOfFirstPrintJobInErrorStateAsync(printQueueName));

            task.Wait();
            bool result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Set printer state as online
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <returns>True/False</returns>
        public static bool SetPrinterStateOnline(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            // Reports only the result of the SetPrinterOnline command and does not read the queue
            // status again afterwards.
            bool result = SetPrinterInfo(printQueueName, Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums.PrintCommands.SetPrinterOnline);

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Set printer state to resume from paused state
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <returns>True/False</returns>
        public static bool SetPrinterStateResume(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            // Sends ResumePrinter through the same SetPrinterInfo path, so success means only what
            // the helper returned for that command.
            bool result = SetPrinterInfo(printQueueName, Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums.PrintCommands.ResumePrinter);

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Set printer port
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <param name="portName">port name</param>
        /// <returns>true/false</returns>
        public static bool SetPrinterPort(string printQueueName, string portName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName + ", portName=" + portName);

            bool result = false;

            // Queue and port names are forwarded as given, and nothing here checks that the port
            // exists; CheckPortExists answers that separately.
            Task<bool> task = Task.Run(async () => await PsdrHelper.SetPrinterPortAsync(printQueueName, portName));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Set diagonose and fix run count info for a print queue
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <param name="diagonoseAndFixRunCount">diagonose and fix count</param>
        /// <returns>True/False</returns>
        public static bool SetPrinterDiagonoseAndFixRunCountInfo(string printQueueName, int diagonoseAndFixRunCount)
        {
            // LogEntry takes no arguments here; the queue name and the composed string are logged
            // by LogInfo once the string is built.
            LoggerUtil.LogEntry();

            bool result = false;

            // Built as count, '#', then the local date in day/month/four-digit-year order with the
            // invariant culture, so a count of 3 gives '3#' followed by a dd/MM/yyyy value
            // whatever the machine's regional settings are.
            string diagonoseAndFixRunCountInfo = diagonoseAndFixRunCount + "#" + DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            LoggerUtil.LogInfo("printQueueName=" + printQueueName + ", diagonoseAndFixRunCountInfo=" + diagonoseAndFixRunCountInfo);

            Task<bool> task = Task.Run(async () => await PsdrHelper.SetPrinterDiagonoseAndFixRunCountInfoAsync(printQueueName, diagonoseAndFixRunCountInfo));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Set diagonose and fix success info for a print queue
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <param name="diagonoseAndFixSuccessCount">diagonose and fix success count</param>
        /// <returns>True/False</returns>
        public static bool SetPrinterDiagonoseAndFixSuccessInfo(string printQueueName, int diagonoseAndFixSuccessCount)
        {
            LoggerUtil.LogEntry();

            bool result = false;

            // Same count#date layout as the run-count string; a success count of 1 yields '1#'
            // plus the day, month and year from the local clock.
            string diagonoseAndFixSuccessInfo = diagonoseAndFixSuccessCount + "#" + DateTime.Now.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);

            LoggerUtil.LogInfo("printQueueName=" + printQueueName + ", diagonoseAndFixSuccessInfo=" + diagonoseAndFixSuccessInfo);

            Task<bool> task = Task.Run(async () => await PsdrHelper.SetPrinterDiagonoseAndFixSuccessInfoAsync(printQueueName, diagonoseAndFixSuccessInfo));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Get the printers port list
        /// </summary>
        /// <returns>json array</returns>
        public static JArray GetPrinterPortsList()
        {
            LoggerUtil.LogEntry();

            JArray portsArray = null;

            // Returns whatever JArray the helper returns, possibly null; the three port methods
            // below each call this and test for null before iterating.
            Task<JArray> task = Task.Run(async () => await PsdrHelper.GetPrinterPortsListAsync());

            task.Wait();
            portsArray = task.Result;

            // The null-conditional Count keeps this exit log from throwing when the helper
            // returned null.
            LoggerUtil.LogExit($"portsArrayCount={portsArray?.Count}");

            return portsArray;
        }

        /// <summary>
        /// Get the wsd ports list
        /// </summary>
        /// <returns>wsd port list</returns>
        public static List<string> GetWsdPrinterPortsList()
        {
            LoggerUtil.LogEntry();

            // Stays null until the first match, so callers get null rather than an empty list both
            // when no WSD port exists and when the port list itself is null.
            List<string> wsdPortList = null;

            JArray printerPortsArray = GetPrinterPortsList();
            if (printerPortsArray != null)
            {
                foreach (var port in printerPortsArray)
                {
                    string portName = port.Value<string>("portName");

                    // The name is upper-cased before the prefix test, so 'wsd-1' and 'WSD-1' both
                    // match; an entry without portName makes ToUpper throw, and with no catch here
                    // the exception reaches the caller.
                    if (portName.ToUpper().StartsWith("WSD-"))
                    {
                        if (wsdPortList == null)
                        {
                            wsdPortList = new List<string>();
                        }

                        wsdPortList.Add(portName);
                    }
                }
            }

            LoggerUtil.LogExit($"wsdPortListCount={wsdPortList?.Count}");

            return wsdPortList;
        }

        /// <summary>
        /// Get the tcp/ip ports list
        /// </summary>
        /// <returns>tcp/ip port list</returns>
        public static List<string> GetTcpIpPrinterPortsList()
        {
            LoggerUtil.LogEntry();

            // Null until the first match, as in GetWsdPrinterPortsList, so no TCP/IP ports also
            // gives null.
            List<string> tcpIpPortList = null;

            try
            {
                JArray printerPortsArray = GetPrinterPortsList();
                if (printerPortsArray != null)
                {
                    foreach (var port in printerPortsArray)
                    {
                        // The null-conditional reads guard only against a null entry; a present
                        // entry lacking either key still yields a null string.
                        string portName = port?.Value<string>("portName");
                        string portDescription = port?.Value<string>("portDescription");

                        // Selection is by description, not by name: a port whose description
                        // contains 'TCP/IP' in any letter case is returned by its portName. A null
                        // description throws, the catch logs it, and the ports gathered before
                        // that entry are still returned.
                        if (portDescription.ToUpper().Contains("TCP/IP"))
                        {
                            if (tcpIpPortList == null)
                            {
                                tcpIpPortList = new List<string>();
                            }

                            tcpIpPortList.Add(portName);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit($"tcpIpPortListCount={tcpIpPortList?.Count}");

            return tcpIpPortList;
        }

        /// <summary>
        /// Create print queue
        /// </summary>
        /// <param name="printQueue">print queue</param>
        /// <param name="port">port</param>
        /// <param name="driverName">driver name</param>
        /// <returns>True/False</returns>
        public static bool CreatePrintQueue(string printQueue, string port, string driverName)
        {
            LoggerUtil.LogEntry($"{printQueue}, {port}, {driverName}");

            bool result = false;

            Task<bool> task = Task.Run(async () => await PsdrHelper.AddPrinterAsync(printQueue, port, driverName));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Validate whether the port exists already or not based on the port name
        /// </summary>
        /// <param name="inPort">port name</param>
        /// <returns></returns>
        public static bool CheckPortExists(string inPort)
        {
            LoggerUtil.LogEntry($"{inPort}");
            bool isPortExist = false; ;
            // A null or empty name returns false at once without querying the port list, and this
            // early return also skips the exit log.
            if (string.IsNullOrEmpty(inPort))
            {
                return isPortExist;
            }
            try
            {
                JArray printerPortsArray = GetPrinterPortsList();
                if (printerPortsArray != null)
                {
                    foreach (var port in printerPortsArray)
                    {
                        // Ordinal comparison that ignores case, so 'LPT1:' matches 'lpt1:', and
                        // the loop stops at the first match; an entry without portName throws here
                        // on null.
                        if (port.Value<string>("portName").Equals(inPort, StringComparison.OrdinalIgnoreCase))
                        {
                            isPortExist = true; 
                            break;
                        }
                    }
                }

            }
            catch(Exception tempEx)
            {
                // Any failure while listing or comparing reports the port as absent, even when a
                // match might have come later in the list.
                isPortExist = false;
                LoggerUtil.LogException(tempEx);

            }

            LoggerUtil.LogExit($"isPortExist={isPortExist}");

            return isPortExist;
        }

        /// <summary>
        /// Create local port
        /// </summary>
        /// <param name="portName">port name</param>
        /// <returns>True/False</returns>
        public static bool CreateLocalPort(string portName)
        {
            LoggerUtil.LogEntry("portName=" + portName);

            bool result = false;

            // The name goes unchanged to AddLocalPortAsync; whether a port of that name already
            // exists is not checked here.
            Task<bool> task = Task.Run(async () => await PsdrHelper.AddLocalPortAsync(portName));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Set default printer
        /// </summary>
        /// <param name="printQueueName">print queue</param>
        /// <returns>True/False</returns>
        public static bool SetDefaultPrinter(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            bool result = false;

            // Returns the helper's bool as is; no queue information is read before or after the
            // change.
            Task<bool> task = Task.Run(async () => await PsdrHelper.SetDefaultPrinterAsync(printQueueName));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Execute RunCommand function
        /// </summary>
        /// <param name="functionName">function name</param>
        /// <param name="parameters">parameters</param>
        /// <returns></returns>
        public static string ExecuteRunCommandFunction(string functionName, string parameters)
        {
            LoggerUtil.LogEntry();
            // The initial empty string is replaced by the helper's result whenever the method
            // returns normally, and that result, possibly null, is written in full to the exit
            // log.
            string result = "";

            Task<string> task = Task.Run(async () => await PsdrHelper.ExecuteRunCommandFunctionAsync(functionName, parameters));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit("result=" + result);

            return result;
        }

        /// <summary>
        /// Delete Printer
        /// </summary>
        /// <param name="printQueueName">print queue</param>
        /// <returns>true/false</returns>
        public static bool DeletePrinter(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            // Takes only the queue name; the driver-package methods below take a driver name or an
            // INF path instead.
            var task = Task.Run(async () => await PsdrHelper.DeletePrinterAsync(printQueueName));
            task.Wait();
            bool result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Remove Printer Driver Package
        /// </summary>
        /// <param name="driverName">driver name</param>
        /// <returns>true/false</returns>
        public static bool RemovePrinterDriverPackage(string driverName)
        {
            LoggerUtil.LogEntry("printerDriverInfPath=" + driverName);

            // Takes a driver name, whereas DeletePrinterDriverPackage takes an INF path such as
            // the one GetPrinterDriverInfPath returns.
            var task = Task.Run(async () => await PsdrHelper.RemovePrinterDriverPackageAsync(driverName));

            task.Wait();
            bool result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Delete Printer Driver Package
        /// </summary>
        /// <param name="printerDriverInfPath">printer driver inf path</param>
        /// <returns>true/false</returns>
        public static bool DeletePrinterDriverPackage(string printerDriverInfPath)
        {
            LoggerUtil.LogEntry("printerDriverInfPath=" + printerDriverInfPath);

            var task = Task.Run(async () => await PsdrHelper.DeletePrinterDriverPackageAsync(printerDriverInfPath));

            task.Wait();
            bool result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Install Driver Experience Package (DXP) for smart driver
        /// </summary>
        /// <param name="metadataSourcePath">metadata source path</param>
        /// <returns>true/false</returns>
        public static bool InstallDXPForSmartDriver(string metadataSourcePath)
        {
            LoggerUtil.LogEntry("metadataSourcePath=" + metadataSourcePath);

            // The metadata source path is forwarded as given, and the returned bool is the
            // helper's result.
            var task = Task.Run(async () => await PsdrHelper.InstallDXPForSmartDriverAsync(metadataSourcePath));

            task.Wait();
            bool result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Get printer driver info
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <returns>printer driver info</returns>
        public static JObject GetPrinterDriverInfo(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);
            JObject driverInfo = null;

            // May return null from the helper; GetPrinterDriverVersion and GetPrinterDriverInfPath
            // dereference the result directly.
            var task = Task.Run(async () => await PsdrHelper.GetPrinterDriverInfoAsync(printQueueName));
            task.Wait();
            driverInfo = task.Result;

            LoggerUtil.LogExit($"driverInfo={driverInfo}");
            return driverInfo;
        }

        /// <summary>
        /// Get the printer driver version
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <returns>driver version</returns>
        public static string GetPrinterDriverVersion(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            string driverVersion = string.Empty;

            // A null driver-info object throws a NullReferenceException to the caller, while a
            // missing driverVersion key gives null, which replaces the empty initial value.
            driverVersion = GetPrinterDriverInfo(printQueueName).Value<string>("driverVersion");

            LoggerUtil.LogExit("driverVersion=" + driverVersion);
            return driverVersion;
        }

        /// <summary>
        /// Get printer driver inf path
        /// </summary>
        /// <param name="printQueueName">print queue name</param>
        /// <returns>inf path</returns>
        public static string GetPrinterDriverInfPath(string printQueueName)
        {
            LoggerUtil.LogEntry("printQueueName=" + printQueueName);

            string printerDriverInfPath = string.Empty;

            // Reads driverInfPath, the kind of value DeletePrinterDriverPackage takes; the path
            // itself is not written to the exit log.
            printerDriverInfPath = GetPrinterDriverInfo(printQueueName).Value<string>("driverInfPath");

            LoggerUtil.LogExit();
            return printerDriverInfPath;
        }

        /// <summary>
        /// Add IPV6 route
        /// </summary>
        /// <param name="NetshCommand">NetshCommand</param>
        /// <returns>True/False</returns>
        public static bool AddIPV6DetailsToRoutingTableAsync(string NetshCommand)
        {
            LoggerUtil.LogEntry("NetshCommand=" + NetshCommand);

            bool result = false;

            // Despite its name, this method blocks until the helper finishes and returns a plain
            // bool rather than a task.
            Task<bool> task = Task.Run(async () => await PsdrHelper.AddIPV6DetailsToRoutingTableAsync(NetshCommand));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Check whether the NetshCommand details alredy existing ot not
        /// </summary>
        /// <param name="NetshCommand">NetshCommand</param>
        /// <returns>True/False</returns>
        public static bool IsIPV6AlreadyExistinginRoutingTable(string NetshCommand)
        {
            LoggerUtil.LogEntry("NetshCommand=" + NetshCommand);

            bool result = false;

            // Returns the helper's bool unchanged; combining this check with
            // AddIPV6DetailsToRoutingTableAsync is left to callers.
            Task<bool> task = Task.Run(async () => await PsdrHelper.IsIPV6AlreadyExistinginRoutingTable(NetshCommand));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Push printer firmware update
        /// </summary>
        /// <param name="portName">port name</param>
        /// <param name="fwUpdateFile">firmware update file</param>
        /// <returns>result</returns>
        public static int PushPrinterFirmwareUpdate(string portName, string fwUpdateFile)
        {
            LoggerUtil.LogEntry();

            int result = 1;

            // Returns the helper's int code unchanged; LogEntry records no arguments, so neither
            // the port nor the file name appears in the entry log.
            Task<int> task = Task.Run(async () => await PsdrHelper.PushPrinterFirmwareUpdate(portName, fwUpdateFile));

            task.Wait();
            result = task.Result;

            LoggerUtil.LogExit($"result={result}");

            return result;
        }

        /// <summary>
        /// Check items and clear all print jobs
        /// </summary>
        /// <param name="printQueueName"></param>
        /// <param name="clearJobStatus"></param>
        /// <returns></returns>
        internal static bool CheckAndClearAllPrintJobs(string printQueueName, out bool clearJobStatus)
        {
            LoggerUtil.LogEntry();

            // The return value says whether one of the listed status bits was set, not whether
            // clearing worked; the clear outcome goes to clearJobStatus.
            bool result = false;

            clearJobStatus = false;

            try
            {
                Enums.PrintQueueInfo printQueueInfo = GetPrintQueueInfo(printQueueName);

                LoggerUtil.LogInfo($"Print Queue Status {printQueueInfo.status}");

                // Any one of bits 0x2, 0x4, 0x80000 or 0x800000 is enough: status 0x80004 matches
                // on 0x4 and 0x80000, while 0x8 matches none here and is only tested by
                // CheckAgeAndClearPrintJobs.
                if ((printQueueInfo.status & 0x2) == 0x2 ||
                    (printQueueInfo.status & 0x4) == 0x4 ||
                    (printQueueInfo.status & 0x80000) == 0x80000 ||
                    (printQueueInfo.status & 0x800000) == 0x800000)
                {
                    // The status is logged in hex so the set bits can be compared directly with
                    // these masks.
                    LoggerUtil.LogInfo("Error identified for clearing all print jobs, Printer status : " + printQueueInfo.status.ToString("X"));

                    result = true;

                    clearJobStatus = ClearPrintJobs(printQueueName);

                    // After clearing, waits for the queue to show zero jobs through up to five
                    // 5-second polls, which can block the caller for about 25 seconds when jobs
                    // remain.
                    printQueueInfo = GetPrintQueueInfoAfterWaitTime(printQueueName);

                    LoggerUtil.LogInfo($"Clear print jobs status {clearJobStatus}");
                }
            }
            catch (Exception exp)
            {
                // An exception before the bit test leaves both outputs false; one thrown after
                // result is set still returns true.
                LoggerUtil.LogException(exp);
            }

            LoggerUtil.LogExit();
            return result;
        }

        /// <summary>
        /// Check Age And ClearPrintJobs
        /// </summary>
        /// <param name="printQueueName"></param>
        /// <param name="clearAllJobsStatus"></param>
        /// <returns></returns>
        internal static bool CheckAgeAndClearPrintJobs(string printQueueName, out bool clearAllJobsStatus)
        {
            LoggerUtil.LogEntry();
            bool result = false;
            clearAllJobsStatus = false;

            try
            {
                Enums.PrintQueueInfo printQueueInfo = GetPrintQueueInfo(printQueueName);
                // These six bits are a different set from CheckAndClearAllPrintJobs; status
                // 0x1008, for example, matches on 0x8 and 0x1000. Here clearing also requires the
                // first job to pass the age check.
                if ((printQueueInfo.status & 0x8) == 0x8 ||
                    (printQueueInfo.status & 0x1000) == 0x1000 ||
                    (printQueueInfo.status & 0x40000) == 0x40000 ||
                    (printQueueInfo.status & 0x2000000) == 0x2000000 ||
                    (printQueueInfo.status & 0x4000000) == 0x4000000 ||
                    (printQueueInfo.status & 0x200000) == 0x200000)
                {
                    LoggerUtil.LogInfo("Error identified for clearing print jobs, Printer status : " + printQueueInfo.status.ToString("X"));

                    // When the age check returns false, nothing is cleared and both result and
                    // clearAllJobsStatus stay false even though a listed bit was set.
                    if (CheckAgeOfFirstPrintJobinQueue(printQueueName))
                    {
                        result = true;

                        // No polling follows this clear, unlike CheckAndClearAllPrintJobs, so
                        // control returns as soon as the command does.
                        clearAllJobsStatus = ClearPrintJobs(printQueueName);

                        LoggerUtil.LogInfo($"Clear print jobs status {clearAllJobsStatus}");
                    }
                }
            }
            catch (Exception exp)
            {
                LoggerUtil.LogException(exp);
            }

            LoggerUtil.LogExit();
            return result;
        }

        /// <summary>
        /// Get print queue info after wait time - 25 sec
        /// </summary>
        /// <param name="printQueueName"></param>
        /// <returns></returns>
        internal static Enums.PrintQueueInfo GetPrintQueueInfoAfterWaitTime(string printQueueName)
        {
            LoggerUtil.LogEntry();

            // The first read is immediate; when it already shows zero jobs, the method returns
            // without any delay.
            Enums.PrintQueueInfo printQueueInfo = GetPrintQueueInfo(printQueueName);

            try
            {
                if (printQueueInfo.jobsCount > 0)
                {
                    // At most five rounds of a 5000 ms delay, so the worst case is 25 seconds plus
                    // six queue reads in all; the last read is returned even if jobs remain.
                    for (int i = 0; i < 5; i++)
                    {
                        // The delay runs on the thread pool, and Wait blocks the current thread
                        // for the full five seconds of each round.
                        Task.Run(async () => await Task.Delay(5000)).Wait();

                        printQueueInfo = GetPrintQueueInfo(printQueueName);
                        if (printQueueInfo.jobsCount == 0)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LoggerUtil.LogException(exp);
            }

            LoggerUtil.LogExit();
            return printQueueInfo;
        }

        /// <summary>
        /// Get print queue status with wait time if printer state is offline
        /// </summary>
        /// <param name="printQueueName"></param>
        /// <param name="isPrinterStatusOffline"></param>
        /// <returns></returns>
        internal static Enums.PrintQueueInfo GetPrintQueueStatusWithWaitTimeForPrinterStateOffline(string printQueueName,out bool isPrinterStatusOffline)
        {
            LoggerUtil.LogEntry();

            // GetPrintQueueInfo catches its own errors, so this first read returns an object even
            // when the query fails.
            Enums.PrintQueueInfo printQueueInfo = GetPrintQueueInfo(printQueueName);
            isPrinterStatusOffline = false;

            try
            {
                // Bit 0x80 is the one this method treats as offline: status 0x80 or 0x480 enters
                // the wait loop, while 0x400 returns at once with the flag false.
                if ((printQueueInfo.status & 0x80) == 0x80)
                {
                    isPrinterStatusOffline = true;

                    // Up to five 5-second waits; if the bit is still set after the last read,
                    // isPrinterStatusOffline stays true and that latest info is returned.
                    for (int i = 0; i < 5; i++)
                    {
                        Task.Run(async () => await Task.Delay(5000)).Wait();

                        printQueueInfo = GetPrintQueueInfo(printQueueName);
                        if ((printQueueInfo.status & 0x80) != 0x80)
                        {
                            // Clearing the flag before breaking lets callers tell a queue whose
                            // bit cleared during the wait from one still showing it.
                            isPrinterStatusOffline = false;
                            LoggerUtil.LogInfo("===========> Printer state offline fixed via adding ipv6 address to routing table.");                            
                            break;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                LoggerUtil.LogException(exp);
            }

            LoggerUtil.LogExit();
            return printQueueInfo;
        }
    }
}
