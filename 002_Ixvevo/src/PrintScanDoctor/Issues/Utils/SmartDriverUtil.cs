/*
 * Fetches a package-info XML and parses it into a SmartDriverPackageInfo for this machine's
 * architecture. It then downloads the driver or device-metadata archive that the XML names, and
 * offers the later install steps: extract, stage, create port and queue, set default, install
 * metadata and unstage. Two static fields are shared state: the package-info address and the
 * installed app version. Set both with their setters before
 * DownloadSmartDriverPackageInfoAndPackage, because that method reads both. Async platform calls
 * are run through Task.Run and blocked on with Wait. Many step methods record a failure code on
 * the passed response object and then rethrow, so callers get both the code and the exception.
 */
using System;
using System.Configuration;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixvevo.PrintScanDoctor.Enums;
using System.IO.Compression;
using System.Xml.Linq;
using Windows.Web.Http;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.Web.Http.Filters;
using Ixvevo.PrintScanDoctor.Helpers;
using RpcClientV2;
using Ixvevo.Bridge.Client.SDKs.PsdrSDK;

namespace Ixvevo.PrintScanDoctor.Issues.Utils
{
    //This is a static class
    internal static class SmartDriverUtil
    {
        //Will be set based on which stack we run on. Default = Prod
        private static string smartDriverPackageInfoLocation = SmartDriverServerUrl(@"https://downloads.printvendor.example/pub/softlib/software13/printers/SUPD/SmartDriverPackageInfo.xml");
        /// <summary>
        /// Stays null until SetSmartDriverInstalledVersion runs. While it is null or empty,
        /// IsHPSmartVersionCompatible treats any minimum version as met.
        /// </summary>
        private static string HPSmartInstalledVersion = null;

        /// <summary>
        /// Used only by DoForcedUninstall, so two callers cannot run the queue deletion at the same
        /// time; no other method takes this lock.
        /// </summary>
        private static readonly object lockObj = new object();

        // The package server's address is the appSettings entry SmartDriverServerUrl when set; the
        // file names stay those of the coded addresses.
        private static string SmartDriverServerUrl(string codedUrl)
        {
            // When the setting is present, only the file name of the coded address is kept and
            // joined onto the configured base with Uri rules. With a base path ending in "/pkgs/"
            // the result is "/pkgs/" plus the file name. Without the trailing slash, the segment
            // "pkgs" is replaced, so the base should end with '/' to keep its last segment.
            string server = ConfigurationManager.AppSettings["SmartDriverServerUrl"];
            // Path.GetFileName on the URL string returns the text after its last '/', which is the
            // XML file name.
            return string.IsNullOrEmpty(server) ? codedUrl : new Uri(new Uri(server), Path.GetFileName(codedUrl)).ToString();
        }

        //Based on enum stackTypes value, it sets the url of SmartDriverPackageInfo.xml
        internal static void SetSmartDriverDownloadInfoFromHPSmart(stackTypes stackType)
        {
            LoggerUtil.LogEntry();
            // Pie and Stage both select the same "_pie_stage" file. An enum value not listed here
            // leaves the current address unchanged, so the previously chosen or default address
            // stays in use.
            if (stackType == stackTypes.Pie)
            {
                smartDriverPackageInfoLocation = SmartDriverServerUrl(@"https://downloads.printvendor.example/pub/softlib/software13/printers/SUPD/SmartDriverPackageInfo_pie_stage.xml");
            }
            else if (stackType == stackTypes.Stage)
            {
                smartDriverPackageInfoLocation = SmartDriverServerUrl(@"https://downloads.printvendor.example/pub/softlib/software13/printers/SUPD/SmartDriverPackageInfo_pie_stage.xml");
            }
            else if (stackType == stackTypes.Prod)
            {
                smartDriverPackageInfoLocation = SmartDriverServerUrl(@"https://downloads.printvendor.example/pub/softlib/software13/printers/SUPD/SmartDriverPackageInfo.xml");
            }
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// The value must be a dotted numeric version string. Anything else makes new Version throw
        /// later, inside IsHPSmartVersionCompatible.
        /// </summary>
        internal static void SetSmartDriverInstalledVersion(string HPSmartInstalledVer)
        {
            LoggerUtil.LogEntry();
            HPSmartInstalledVersion = HPSmartInstalledVer;
            LoggerUtil.LogExit();
        }

        /// <summary>
        /// Returns whatever PrintQueueHelper.DeleteRoamQueue reports, with the call serialized by
        /// lockObj.
        /// </summary>
        internal static bool DoForcedUninstall(SmartDriverPackageInfo packageInfo)
        {
            LoggerUtil.LogEntry();
            bool forcedUninstallSucceeded = false;
            lock (lockObj)
            {
                // The passed packageInfo is not read; the outcome depends only on the queue
                // deletion.
                forcedUninstallSucceeded = PrintQueueHelper.DeleteRoamQueue();
            }
            LoggerUtil.LogInfo($"forcedUninstallSucceeded = {forcedUninstallSucceeded}");
            LoggerUtil.LogExit();
            return forcedUninstallSucceeded;
        }

        /// <summary>
        /// Any failure to parse either version is not caught here. It propagates to the caller, and
        /// DownloadSmartDriverPackageInfoAndPackage reports it as DriverDownloadFailed.
        /// </summary>
        internal static bool IsHPSmartVersionCompatible(string HPSmartMinVersion)
        {
            LoggerUtil.LogEntry();
            bool isSmartVersionCompatible = true;

            // Compares only when both versions are present; a missing value on either side counts
            // as compatible.
            if (!String.IsNullOrEmpty(HPSmartInstalledVersion) && !String.IsNullOrEmpty(HPSmartMinVersion))
            {
                var installedSmartAppVersion = new Version(HPSmartInstalledVersion);
                var minSupportedSmartAppVersion = new Version(HPSmartMinVersion);
                // Comparison is per numeric component. Installed "5.2.1" against minimum "5.3"
                // gives 5.2.1 < 5.3, so the result is incompatible. Components left out count as
                // lower than zero, so "5.3" is below "5.3.0" and is also reported incompatible.
                if (installedSmartAppVersion.CompareTo(minSupportedSmartAppVersion) < 0)
                {
                    isSmartVersionCompatible = false;
                    LoggerUtil.LogInfo($"Incompatible Smart App Version detected." +
                                       $"HPSmartInstalledVersion = {HPSmartInstalledVersion}, " +
                                       $"HPSmartMinVersion required = {HPSmartMinVersion}");
                }
            }
            LoggerUtil.LogExit();
            return isSmartVersionCompatible;
        }

        /// <summary>
        /// Blocks until PsdrHelper.FtpDownloadFileAsync finishes and returns its success flag. A
        /// fault in that task surfaces from Wait as an AggregateException, which this method does
        /// not catch.
        /// </summary>
        internal static bool DownloadFromFtpLocation(string ftpUrl, string saveFileLocation)
        {
            LoggerUtil.LogEntry("Src: " + ftpUrl + ", Dst: " + saveFileLocation);
            bool isFileDownloaded = false;

            // Task.Run starts the async call on a pool thread, so its continuations do not need
            // the caller's thread, which Wait is blocking.
            Task<bool> taskFinalResult = Task.Run(async () => await PsdrHelper.FtpDownloadFileAsync(ftpUrl, saveFileLocation));
            taskFinalResult.Wait();
            isFileDownloaded = taskFinalResult.Result;

            LoggerUtil.LogExit($"isFileDownloaded : {isFileDownloaded}");
            return isFileDownloaded;
        }

        //This fn will parse <SmartDriverPackageInfo.xml> contents and update <packageInfo> with the parsed values
        private static void ParseSmartDriverPackageInfoXmlContents(string xmlContents, out SmartDriverPackageInfo packageInfo)
        {
            LoggerUtil.LogEntry();
            packageInfo = null;
            try
            {
                // Empty content is thrown and immediately caught here, so it is only logged. Every
                // failure, including malformed XML or an error inside ParseSmartDriverPackageInfo,
                // leaves packageInfo null and does not escape this method.
                if (string.IsNullOrEmpty(xmlContents))
                {
                    throw new Exception("xmlContents is empty");
                }
                else
                {
                    // The root element is passed on, and the parser searches its descendants
                    // rather than expecting fixed positions.
                    var element = XDocument.Parse(xmlContents).Root;
                    ParseSmartDriverPackageInfo(element, out packageInfo);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
        }

        //This fn will parse <SmartDriverPackageInfo.xml> and update <packageInfo> with the parsed values
        private static void ParseSmartDriverPackageInfoXmlFile(string xmlFileName, out SmartDriverPackageInfo packageInfo)
        {
            LoggerUtil.LogEntry();
            packageInfo = null;
            try
            {
                if (string.IsNullOrEmpty(xmlFileName))
                {
                    throw new Exception("xmlFileName is empty");
                }
                else
                {
                    // XElement.Load reads the file from disk; a missing or malformed file throws
                    // and is only logged.
                    var element = XElement.Load(xmlFileName);
                    ParseSmartDriverPackageInfo(element, out packageInfo);
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            finally
            {
                // The input file is deleted whether parsing succeeded or failed, so it cannot be
                // parsed a second time.
                CommonUtil.TryDeleteFileFromTempDirectory(xmlFileName);
            }
            LoggerUtil.LogExit();
        }

        //This API updates <packageInfo> with the parsed values from the supplied <element>
        private static void ParseSmartDriverPackageInfo(XElement element, out SmartDriverPackageInfo packageInfo)
        {
            LoggerUtil.LogEntry();
            // Starts with a fresh object, so any value the XML does not supply keeps its default.
            packageInfo = new SmartDriverPackageInfo();
            try
            {
                string osArchitecture;
                GetOSArchitecture(out osArchitecture);
                if (string.IsNullOrEmpty(osArchitecture))
                {
                    LoggerUtil.LogExit("osArchitecture is empty");
                    packageInfo = null;
                    return;
                }

                if (element != null)
                {
                    //iterate over each element to get Driver info
                    foreach (XElement DriverInfo in element.Descendants("DriverInfo"))
                    {
                        // Only DriverInfo elements whose type attribute is exactly "Rqueue"
                        // (case-sensitive) are read. Descendants() walks nested elements at every
                        // depth. If there are several Rqueue blocks or repeated element names, the
                        // value met last in document order wins.
                        foreach (XAttribute attributeType in DriverInfo.Attributes("type"))
                        {
                            //take only rqueue type
                            if (attributeType.Value == "Rqueue")
                            {
                                //iterate over driver param
                                foreach (XElement drivers in DriverInfo.Descendants())
                                {
                                    // XName compares equal to a plain string only when the element
                                    // has no namespace. An XML file with a default namespace would
                                    // match none of these names and leave every field unset.
                                    if (drivers.Name == "Name")
                                    {
                                        packageInfo.DriverName = drivers.Value;
                                    }
                                    else if (drivers.Name == "QUEUE")
                                    {
                                        packageInfo.RQueueName = drivers.Value;
                                    }
                                    else if (drivers.Name == "PORT")
                                    {
                                        packageInfo.RQueuePortName = drivers.Value;
                                    }
                                    else if (drivers.Name == "Version")
                                    {
                                        packageInfo.DriverVersion = drivers.Value;
                                    }
                                    else if (drivers.Name == "HPSMART_MINVER")
                                    {
                                        packageInfo.HPSmartMinVer = drivers.Value;
                                    }
                                    else if (drivers.Name == "FORCED_INSTALL")
                                    {
                                        packageInfo.ForcedInstall = drivers.Value;
                                    }
                                    else if (drivers.Name == "INF")
                                    {
                                        //iterate over this element to match arch type
                                        foreach (XAttribute arch in drivers.Attributes("arch"))
                                        {
                                            //match to osArchitecture;
                                            if (arch.Value == osArchitecture)
                                            {
                                                // Only the INF whose arch attribute equals the OS
                                                // value ("x64" or "x86") is kept. If none matches,
                                                // DriverInfFileName stays unset.
                                                packageInfo.DriverInfFileName = drivers.Value;
                                            }
                                        }
                                    }//end of inf
                                }//end of iterate param
                            }//end of if rqueue
                        }//end of attributes
                    }//end of iterate over driver info

                    //iterate over each element to get Download info
                    foreach (XElement Download in element.Descendants("Download"))
                    {
                        // Every descendant of a Download element is treated as a link entry.
                        foreach (XElement temp in Download.Descendants())
                        {
                            var dptype = temp.Attribute("type");
                            var arch = temp.Attribute("arch");
                            // Each entry needs a type attribute; without one, dptype.Value throws.
                            // Only driver_rqueue entries also need arch, because && skips
                            // arch.Value when the type differs. An exception here goes to the
                            // catch below, which nulls packageInfo and rethrows.
                            if (dptype.Value == "driver_rqueue" && arch.Value == osArchitecture)
                            {
                                // The driver link must match the OS architecture, while a DXP link
                                // is taken whatever its arch. For either kind, the last matching
                                // entry wins.
                                packageInfo.DriverPackageDownloadLink = temp.Value;
                            }
                            else if (dptype.Value == "DXP")
                            {
                                packageInfo.DXPPackageDownloadLink = temp.Value;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                packageInfo = null;
                // Setting null first means the caller's out variable is null when the rethrow
                // reaches ParseSmartDriverPackageInfoXmlContents.
                throw ex;
            }
            // Reached only on the non-null path, because the empty-architecture branch returns
            // early and the catch rethrows.
            LoggerUtil.LogExit("Driver Version: " + packageInfo.DriverVersion);
        }

        //Download and parse the SmartDriverPackageInformation.xml
        internal static SmartDriverPackageInfo DownloadAndParseSmartDriverPackageInfoXml()
        {
            LoggerUtil.LogEntry();
            SmartDriverPackageInfo packageInfo = null;
            try
            {
                // Without a save location, DownloadFile returns the body as text from the
                // cache-less client. A failed download, empty content and bad XML all end with
                // null returned.
                ParseSmartDriverPackageInfoXmlContents(DownloadFile(smartDriverPackageInfoLocation), out packageInfo);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }
            LoggerUtil.LogExit();
            return packageInfo;
        }

        /// <summary>
        /// Chooses the client by mode: an empty location means a text fetch, and a set location
        /// means a file download.
        /// </summary>
        private static HttpClient GetHttpClient(string saveFileLocation)
        {
            HttpClient httpClient = null;

            // For text fetches, cache reads, cache writes and cookies are turned off, so each
            // request for the package info goes to the server rather than reusing a stored copy.
            if (String.IsNullOrWhiteSpace(saveFileLocation))
            {
                var filter = new HttpBaseProtocolFilter();
                filter.CacheControl.ReadBehavior = HttpCacheReadBehavior.NoCache;
                filter.CacheControl.WriteBehavior = HttpCacheWriteBehavior.NoCache;
                filter.CookieUsageBehavior = HttpCookieUsageBehavior.NoCookies;
                httpClient = new HttpClient(filter);
            }
            else
            {
                // File downloads use the default filter, so normal caching and cookies apply.
                var filter = new HttpBaseProtocolFilter();
                httpClient = new HttpClient(filter);
            }
            return httpClient;
        }

        //API to download a file from https server
        internal static string DownloadFile(string Url, string saveFileLocation = "")
        {
            LoggerUtil.LogEntry();
            string responseString = "";

            HttpClient httpClient = null;
            // Converts ftp: to https: and refuses any other scheme before a request is built. A
            // bad URL throws here, outside the try, straight to the caller.
            Uri resourceAddress = ReplaceFtpToHttps(Url);

            try
            {
                var requestTask = Task.Run(async () =>
                {
                    var request_ = new HttpRequestMessage(HttpMethod.Get, resourceAddress);
                    httpClient = GetHttpClient(saveFileLocation);
                    responseString = "";
                    // ResponseHeadersRead completes once the headers arrive, so in file mode the
                    // body is streamed to disk instead of being buffered in memory first.
                    var response = await httpClient.SendRequestAsync(request_, HttpCompletionOption.ResponseHeadersRead);
                    if (response.IsSuccessStatusCode)
                    {
                        LoggerUtil.LogInfo("**** Successfully got the result from " + response.Source.ToString());

                        if (!String.IsNullOrWhiteSpace(saveFileLocation))
                        {
                            // Any earlier file at the target path is removed before the new
                            // content is written.
                            CommonUtil.TryDeleteFileFromTempDirectory(saveFileLocation);
                            using (var streamToReadFrom = (await response.Content.ReadAsInputStreamAsync()).AsStreamForRead())
                            {
                                using (Stream streamToWriteTo = new FileStream(saveFileLocation, FileMode.Create))
                                {
                                    await streamToReadFrom.CopyToAsync(streamToWriteTo);
                                }
                            }
                        }
                        else
                        {
                            var url = await response.Content.ReadAsStringAsync();
                            responseString = url;
                        }
                    }
                    else
                    {
                        // A non-success status faults the task, so Wait throws an
                        // AggregateException, which the catch rethrows unchanged.
                        throw new Exception("ResponseHeadersRead failed");
                    }
                    return responseString;
                });
                requestTask.Wait();
                // In file mode the result is "", and the data is in the saved file; in text mode
                // it is the body text.
                responseString = requestTask.Result;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            finally
            {
                // httpClient is assigned inside the task, so it is set here once Wait has returned
                // or thrown, provided the task got that far.
                if (null != httpClient)
                {
                    httpClient.Dispose();
                    httpClient = null;
                }
            }

            LoggerUtil.LogExit();
            return responseString;
        }

        //This API(wrapper) will try to (download + update) the <packageInfo> if available
        internal static string DownloadSmartDriverPackageInfoAndPackage(PsdrInstallPrinterResponse response,
                                                                        out SmartDriverPackageInfo packageInfo,
                                                                        string packageType = "driver_rqueue")
        {
            // packageType must be "driver_rqueue" or "DXP". Any other value makes
            // GetDownloadLinkBasedOnPackageType return an empty link.
            LoggerUtil.LogEntry("packageType : " + packageType);
            string downloadedArchiveName = null;
            bool driverOrDXPDownloadStatus = false;
            packageInfo = null;

            try
            {
                packageInfo = DownloadAndParseSmartDriverPackageInfoXml();
                if (packageInfo != null)
                {
                    // An incompatible app version is reported on the response and returns null
                    // without downloading anything. packageInfo is still handed back filled in.
                    if (!IsHPSmartVersionCompatible(packageInfo.HPSmartMinVer))
                    {
                        response.UpdateResponse(PsdrInstallResult.InCompatibleSmartAppVersion, "Incompatible Smart App Version detected");
                        return downloadedArchiveName;
                    }

                    // With an empty link, the file name built from it is empty and DownloadFile
                    // rejects the URL, so all three tries fail and the exception below is thrown.
                    var driverPackageDownloadLink = GetDownloadLinkBasedOnPackageType(packageInfo, packageType);

                    //Try to download the package for a total of 3 times
                    for (int numTries = 1; numTries <= 3; numTries++)
                    {
                        // Up to three attempts, stopping at the first success. Only a driver
                        // archive path is stored on packageInfo; a DXP archive path is only
                        // returned.
                        driverOrDXPDownloadStatus = TryDownloadSmartDriverPackage(driverPackageDownloadLink, out downloadedArchiveName);
                        if (driverOrDXPDownloadStatus)
                        {
                            if (packageType == "driver_rqueue")
                            {
                                packageInfo.DriverPackageDownloadPath = downloadedArchiveName;
                            }

                            break;
                        }
                    }
                }

                //If not successful by now, trigger an exception
                if (!driverOrDXPDownloadStatus)
                {
                    throw new Exception("Driver Download failed after multiple retries.");
                }
            }
            catch (Exception ex)
            {
                // Every failure inside the try, including a version-parse error from the
                // compatibility check, is recorded as DriverDownloadFailed before the rethrow.
                response?.UpdateResponse(PsdrInstallResult.DriverDownloadFailed, ex);
                downloadedArchiveName = "";
                throw ex;
            }

            LoggerUtil.LogExit($"downloadStatus : {driverOrDXPDownloadStatus}, downloadedArchiveName : {downloadedArchiveName}");
            return downloadedArchiveName;
        }

        internal static bool TryDownloadSmartDriverPackage(string driverPackageDownloadLink, out string downloadedArchiveName)
        {
            LoggerUtil.LogEntry();
            downloadedArchiveName = "";

            var downloadStatus = false;

            try
            {
                // The local name is the link's last path segment appended to the temp folder path.
                // For a link ending in "/pkg_x64.zip" the file is the temp path plus
                // "pkg_x64.zip".
                downloadedArchiveName = CommonUtil.GetTempFolderPath() + Path.GetFileName(driverPackageDownloadLink).Split(new[] { '/' }).Last();
                DownloadFile(driverPackageDownloadLink, downloadedArchiveName);
                // True only when DownloadFile returns without throwing. On failure the built name
                // is still returned through the out parameter, with false.
                downloadStatus = true;
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            LoggerUtil.LogExit("downloadedArchiveName : " + downloadedArchiveName);
            return downloadStatus;
        }

        //This API will extract the downloaded package to a unique location
        internal static void ExtractArchive(string downloadedArchiveName, out string extractedFolderName)
        {
            LoggerUtil.LogEntry("downloadedArchiveName : " + downloadedArchiveName);
            bool extractSuccess = false;

            try
            {
                // A false result from CommonUtil.ExtractArchive is turned into an exception. The
                // out name is set to "" on failure before the rethrow.
                extractSuccess = CommonUtil.ExtractArchive(downloadedArchiveName, out extractedFolderName);
                if (!extractSuccess) throw new Exception("Extracting the archive failed.");
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                extractedFolderName = "";
                throw ex;
            }

            LoggerUtil.LogExit($"extractSuccess : {extractSuccess}, extractedFolderName : {extractedFolderName}");
        }

        //This API for Staging the extracted driver
        internal static void StagePrinterDriver(PsdrInstallPrinterResponse response,
                                                    string sourceInfFileName,
                                                    string driverName)
        {
            LoggerUtil.LogEntry(sourceInfFileName + ", " + driverName);

            string osArchitecture;
            // The architecture string is passed to the staging call so the package is staged for
            // this OS.
            GetOSArchitecture(out osArchitecture);

            // Ensure print spooler is running before installing printers
            try
            {
                ulong jobLog;
                // A spooler check failure is only logged; staging is still attempted afterwards.
                ServiceUtil.EnsureSpoolerRunning(out jobLog);
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
            }

            // call Stage API
            try
            {
                var stageDriverTask = Task.Run(async () =>
                                  await PsdrHelper.AddPrinterDriverPackageAsync(sourceInfFileName, driverName, osArchitecture));
                stageDriverTask.Wait();
                // A false result is treated like an exception, and both are recorded as
                // DriverStagingFailed.
                if (!stageDriverTask.Result) throw new Exception("Staging the driver package failed.");
            }
            catch (Exception ex)
            {
                response?.UpdateResponse(PsdrInstallResult.DriverStagingFailed, ex);
                throw ex;
            }
            LoggerUtil.LogExit();
        }

        //This API for Creating the Roam's local port using RPC
        internal static void CreateLocalPort(PsdrInstallPrinterResponse response, string localPortName)
        {
            LoggerUtil.LogEntry();
            try
            {
                // An existing port counts as success; the port is created only when it is missing.
                if (!PrintUtil.CheckPortExists(localPortName) && !PrintUtil.CreateLocalPort(localPortName))
                {
                    throw new Exception("Creating the local port failed.");
                }
            }
            catch (Exception ex)
            {
                response?.UpdateResponse(PsdrInstallResult.LocalPortCreationFailed, ex);
                throw ex;
            }
            LoggerUtil.LogExit();
        }

        //This API for Creating the Roam's print queue using RPC
        internal static void CreateRoamPrintQueue(PsdrInstallPrinterResponse response, string printQueueName, string localPortName, string driverName)
        {
            LoggerUtil.LogEntry();
            try
            {
                // A false result from PrintUtil.CreatePrintQueue is recorded as
                // PrintQueueCreationFailed and rethrown.
                if (!PrintUtil.CreatePrintQueue(printQueueName, localPortName, driverName)) throw new Exception("Creating the print queue failed.");
            }
            catch (Exception ex)
            {
                response?.UpdateResponse(PsdrInstallResult.PrintQueueCreationFailed, ex);
                throw ex;
            }
            LoggerUtil.LogExit();
        }

        //This API for trying to set the printer as default using RPC
        internal static void TrySetDefaultPrinter(PsdrInstallPrinterResponse setDefaultPrinterResponse, string printQueueName)
        {
            var defaultPrinterState = false;
            LoggerUtil.LogEntry();
            try
            {
                // Wait for 5 secs before setting the Roam print queue as default
                Task.Delay(5000).Wait();

                defaultPrinterState = PrintUtil.SetDefaultPrinter(printQueueName);
                // Both outcomes are written to the response; only an exception makes the method
                // throw.
                if (defaultPrinterState)
                {
                    setDefaultPrinterResponse?.UpdateResponse(PsdrInstallResult.Success, $"{defaultPrinterState}");
                }
                else
                {
                    setDefaultPrinterResponse?.UpdateResponse(PsdrInstallResult.SetDefaultPrinterFailed, $"{defaultPrinterState}");
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                setDefaultPrinterResponse?.UpdateResponse(PsdrInstallResult.SetDefaultPrinterFailed, ex);
                throw ex;
            }
            LoggerUtil.LogExit();
        }

        //This fn Returns the OS arch that the s/m is running
        internal static void GetOSArchitecture(out string osArchitecture)
        {
            osArchitecture = string.Empty;
            // These strings are the values matched against the arch attributes in the package XML.
            // Any 64-bit OS reports "x64".
            if (Environment.Is64BitOperatingSystem)
            {
                osArchitecture = "x64";
            }
            else
            {
                osArchitecture = "x86";
            }
        }

        //This API will extract the installed PRQueue and its driver version
        internal static void GetInstalledRoamQueueDetails(out string rQueueName, out string driverVersion, out string driverStoreInfPath)
        {
            LoggerUtil.LogEntry();
            rQueueName = string.Empty;
            driverVersion = string.Empty;
            driverStoreInfPath = string.Empty;

            try
            {
                // Takes the first queue flagged IsRoamQueue and stops there. If there is none, or
                // the list is null, all three outputs stay empty.
                List<SystemPrintQueue> systemPrintQList = PrintScanDoctor.GetInstalledSystemPrintQueues(false);
                if (systemPrintQList != null)
                {
                    foreach (SystemPrintQueue systemPrintQ in systemPrintQList)
                    {
                        if (systemPrintQ.IsRoamQueue)
                        {
                            rQueueName = systemPrintQ.Name;
                            driverVersion = PrintUtil.GetPrinterDriverVersion(systemPrintQ.Name);
                            driverStoreInfPath = PrintUtil.GetPrinterDriverInfPath(systemPrintQ.Name);
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                throw ex;
            }

            LoggerUtil.LogExit($"rQueueName = {rQueueName}, driverVersion = {driverVersion}, driverStoreInfPath = {driverStoreInfPath}");
        }

        //This API will check if update is available
        internal static bool IsDriverUpdateAvailable(PsdrInstallPrinterResponse response, string soarDriverVersion, string installedDriverVersion)
        {
            LoggerUtil.LogEntry("soarDriverVersion : " + soarDriverVersion + ", installedDriverVersion : " + installedDriverVersion);
            var updateAvailable = false;
            try
            {
                var soarPackageVersion = new Version(soarDriverVersion);
                var installedPackageVersion = new Version(installedDriverVersion);
                if (soarPackageVersion.CompareTo(installedPackageVersion) > 0)
                {
                    updateAvailable = true;
                }
            }
            catch (Exception ex)
            {
                LoggerUtil.LogException(ex);
                response?.UpdateResponse(PsdrInstallResult.CheckForUpdateFailed, ex);
                throw ex;
            }

            LoggerUtil.LogExit($"isUpdateAvailable : {updateAvailable}");
            return updateAvailable;
        }

        //This API will install the smart DXP
        internal static void InstallSmartDriverDeviceMetadataPackage(PsdrInstallDXPResponse response,
                                                                        string deviceMetadataPackagePath)
        {
            LoggerUtil.LogEntry("deviceMetadataPackagePath = " + deviceMetadataPackagePath);
            bool installResult = false;
            try
            {
                // A false result is turned into an exception, so every failure is recorded as
                // DXPInstallationFailed and rethrown.
                installResult = PrintUtil.InstallDXPForSmartDriver(deviceMetadataPackagePath);
                if (!installResult) throw new Exception("Installing the device metadata package failed.");
            }
            catch (Exception ex)
            {
                response?.UpdateResponse(PsdrInstallDXPResult.DXPInstallationFailed, ex);
                throw ex;
            }
            LoggerUtil.LogExit($"installResult = {installResult}");
        }

        //This API will get the download link based on packageType
        private static string GetDownloadLinkBasedOnPackageType(SmartDriverPackageInfo smartDriverPackageInfo, string packageType)
        {
            LoggerUtil.LogEntry();
            string downloadLink = string.Empty;
            if (smartDriverPackageInfo != null)
            {
                // Matching is exact and case-sensitive. A null package info or an unknown type
                // returns an empty string.
                if ("driver_rqueue" == packageType)
                {
                    downloadLink = smartDriverPackageInfo.DriverPackageDownloadLink;
                }
                else if ("DXP" == packageType)
                {
                    downloadLink = smartDriverPackageInfo.DXPPackageDownloadLink;
                }
            }

            LoggerUtil.LogExit($"packageType = {packageType}, downloadLink = {downloadLink}");
            return downloadLink;
        }

        //This method will replace FTP with HTTPS
        private static Uri ReplaceFtpToHttps(string Url)
        {
            Url = Url.Replace("ftp:", "https:");
            Uri resourceAddress;
            if (!Uri.TryCreate(Url.Trim(), UriKind.Absolute, out resourceAddress))
            {
                throw new Exception("Url conversion failed");
            }
            if (!string.Equals(resourceAddress.Scheme, Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Scheme is not https");
            }
            return resourceAddress;
        }

        //This API for Unstaging the existing printer driver otherwise install fails
        internal static void UnstagePrinterDriver(PsdrInstallPrinterResponse response,
                                                    string driverStoreLocation)
        {
            LoggerUtil.LogEntry("driverStoreLocation : " + driverStoreLocation);

            // call Unstage API
            try
            {
                // Only an exception from the task counts as failure here, and it is recorded as
                // DriverUnstagingFailed.
                var unstageTask = Task.Run(async () =>
                                  await PsdrHelper.DeletePrinterDriverPackageAsync(driverStoreLocation));
                unstageTask.Wait();
            }
            catch (Exception ex)
            {
                response?.UpdateResponse(PsdrInstallResult.DriverUnstagingFailed, ex);
                throw ex;
            }
            LoggerUtil.LogExit();
        }
    }//end class
}
