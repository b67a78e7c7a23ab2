using System.Collections.Generic;
using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Xunit;
using Doctor = Ixvevo.PrintScanDoctor.PrintScanDoctor;

namespace Tests
{
    /// <summary>Diagnose and fix (L7), discovery (L6), the connectivity check (L8) and LEDM addresses (L14).</summary>
    public class DiagnoseTests
    {
        private const string Uuid = "4509a320-00a0-008f-00b6-002507510eca";
        private const string PrinterAddress = "127.0.0.12";

        /// <summary>
        /// A WSD printer's queue "Office" with every problem the tests fix: spooler stopped and
        /// manual, a stuck job in an error state, paused, set to use the printer offline, moved to a
        /// TCP/IP port that leads nowhere, and disabled in Device Manager.
        /// </summary>
        private const string Machine = @"{
  'elevatedService': { 'name': 'PsdrElevatedService', 'version': '1.4.0.0', 'elevationAnswer': 'Accepted' },
  'services': [ { 'name': 'PsdrElevatedService', 'state': 4, 'startupType': 2 }, { 'name': 'Spooler', 'state': $SPOOLER, 'startupType': $STARTUP },
                { 'name': 'fdPHost', 'state': 4, 'startupType': 3 }, { 'name': 'FDResPub', 'state': 4, 'startupType': 3 }, { 'name': 'wuauserv', 'state': 4, 'startupType': 3 } ],
  'ports': [ { 'name': 'WSD-$UUID', 'description': 'WSD Port', 'hostAddress': '$ADDRESS' },
             { 'name': 'IP_10.9.9.9', 'description': 'Standard TCP/IP Port', 'hostAddress': '10.9.9.9' } ],
  'registry': {
    'HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\Office\\PnPData': {
      'HardwareID': { 'dataType': 1, 'valueData': 'WSDPRINT\\HPLaserJet_M404' },
      'DeviceInstanceId': { 'dataType': 1, 'valueData': 'SWD\\PRINTENUM\\WSD-$UUID' } },
    'HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\PRINTENUM\\WSD-$UUID': { 'ContainerID': { 'dataType': 1, 'valueData': '{$UUID}' } },
    'HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Enum\\SWD\\DAFWSDProvider\\urn:uuid:$UUID': {
      'LocationInformation': { 'dataType': 1, 'valueData': 'http://$ADDRESS:3911/$UUID' },
      'FriendlyName': { 'dataType': 1, 'valueData': 'HP LaserJet Pro M404dn (NPI1A2B3C)' } } },
  'devices': [ { 'instanceId': 'SWD\\PRINTENUM\\WSD-$UUID', 'hardwareIds': [ 'WSDPRINT\\HPLaserJet_M404' ], 'deviceClass': 'printer', 'name': 'Office',
                 'status': $STATUS, 'problem': $PROBLEM } ],
  'printQueues': [ { 'name': 'Office', 'portName': '$PORT', 'driverName': 'HP LaserJet Class Driver', 'deviceInstanceId': 'SWD\\PRINTENUM\\WSD-$UUID',
      'containerId': '{$UUID}', 'jobs': $JOBS, 'status': $QUEUESTATUS, 'attributes': $ATTRIBUTES, 'isDefault': true, 'isRoamQueue': false,
      'roamQueuePortName': '', 'printerOfflineFixPortName': '', 'diagonoseAndFixSuccessInfo': '', 'diagonoseAndFixRunCountInfo': '' } ],
  'pnpObjects': [ { 'type': 'DeviceContainer', 'id': '{$UUID}', 'properties': { 'System.Devices.ModelName': 'HP LaserJet Pro M404dn' } } ],
  'wsdDevices': [ { 'uuid': '$UUID', 'name': 'HP LaserJet Pro M404dn (NPI1A2B3C)', 'ipAddress': '$ADDRESS', 'serialNumber': 'CN12345678',
                    'modelName': 'HP LaserJet Pro M404dn', 'modelNumber': 'M404dn' } ],
  'deviceInterfaces': [ { 'id': '\\\\?\\USB#VID_03F0&PID_0A2A#SN1#{a5dcbf10-6530-11d2-901f-00c04fb951ed}', 'name': 'HP LaserJet M110w',
      'properties': { 'System.Devices.InterfaceClassGuid': '{A5DCBF10-6530-11D2-901F-00C04FB951ED}', 'System.Devices.InterfaceEnabled': true } } ]
}";

        private const string Printer = @"{ 'model': 'HP LaserJet Pro M404dn', 'serialNumber': 'CN12345678', 'uuid': '$UUID', 'hostName': 'NPI1A2B3C',
  'ipv4': '$ADDRESS', 'ipv6': 'fe80::a2b1:c2ff:fed3:e4f5', 'ewsPassword': 'secret', 'iccSupported': $ICC, 'iccState': 'checkCompleted', 'iccErrorDetails': 'connected' }";

        private static void UseMachine(bool broken)
        {
            StandIn.Machine(Machine.Replace("$UUID", Uuid).Replace("$ADDRESS", PrinterAddress)
                .Replace("$SPOOLER", broken ? "1" : "4").Replace("$STARTUP", broken ? "3" : "2")
                .Replace("$STATUS", broken ? "25183242" : "25182218").Replace("$PROBLEM", broken ? "22" : "0")
                .Replace("$PORT", broken ? "IP_10.9.9.9" : "WSD-" + Uuid)
                .Replace("$JOBS", broken ? "[ { 'ageSeconds': 600, 'status': 2 } ]" : "[]").Replace("$QUEUESTATUS", broken ? "524289" : "0")
                .Replace("$ATTRIBUTES", broken ? "1024" : "0"));
        }

        private static StandInPrinter StartPrinter(bool iccSupported = true)
        {
            return new StandInPrinter(Printer.Replace("$UUID", Uuid).Replace("$ADDRESS", PrinterAddress).Replace("$ICC", iccSupported ? "true" : "false"), PrinterAddress, 443);
        }

        /// <summary>"Id:Result:problem,problem:action=status,..." per response.</summary>
        private static Dictionary<TestId, string> Outcomes(IList<PsdrTestResponse> responses)
        {
            return responses.ToDictionary(r => r.Id, r => r.DiagnoseInfo.Result + ":"
                + string.Join(",", (r.DiagnoseInfo.DetectedProblemList ?? new List<DetectedProblemInfo>()).Select(p => p.ProblemId)) + ":"
                + string.Join(",", (r.FixInfo.AttemptedFixActionList ?? new List<FixActionInfo>()).Select(a => a.ActionId + "=" + a.Status)));
        }

        [Fact]
        public void EveryTestFindsItsProblemAndFixesWhatItCan()
        {
            using (StartPrinter())
            {
                UseMachine(broken: true);
                var doctor = new Doctor();

                var first = Outcomes(doctor.RunMultipleTests(new PsdrGroupTestRequest { Id = GroupTestId.All, PrintQueueName = "Office", Type = TestType.Common }));
                var second = Outcomes(doctor.RunMultipleTests(new PsdrGroupTestRequest { Id = GroupTestId.Multiple, PrintQueueName = "Office", Type = TestType.Common,
                    IdList = new List<TestId> { TestId.PrintSpooler, TestId.PrintJobStuckInQueue, TestId.PrinterOffline, TestId.PrintQueueErrors, TestId.PortMismatch, TestId.DeviceManager } }));

                Assert.Equal(8, first.Count);
                Assert.Equal("ProblemFound:SpoolerNotRunning,SpoolerServiceStartupTypeNotAuto:SetSpoolerServiceStartupTypeAuto=Fixed,StartSpoolerService=Fixed", first[TestId.PrintSpooler]);
                Assert.Equal("ProblemFound:JobsStuckInPrintQueue:ClearAllPrintJobs=Fixed", first[TestId.PrintJobStuckInQueue]);
                Assert.StartsWith("ProblemFound:PortMismatchDetected,UsePrinterOfflineChecked,", first[TestId.PrinterOffline]);
                Assert.Contains("DeviceEnable=Fixed,AssignMatchingPrinterPort=Fixed,UncheckUsePrinterOffline=Fixed", first[TestId.PrinterOffline]);
                Assert.Equal("ProblemFound:PrinterStatePaused,PrinterStatePagePunt:NoAction=NotFixed,SetPrinterStatusResume=Fixed", first[TestId.PrintQueueErrors]);
                Assert.Equal("NoProblemFound::", second[TestId.PrintSpooler]);
                Assert.Equal("NoProblemFound::", second[TestId.PrintJobStuckInQueue]);
                Assert.Equal("NoProblemFound::", second[TestId.PrinterOffline]);
                Assert.Equal("ProblemFound:PrinterStatePagePunt:NoAction=NotFixed", second[TestId.PrintQueueErrors]);
                Assert.Equal("NoProblemFound::", second[TestId.PortMismatch]);
                Assert.Equal("NoProblemFound::", second[TestId.DeviceManager]);
            }
        }

        [Fact]
        public void PortMismatchAndADisabledDeviceAreFixedOnTheirOwn()
        {
            UseMachine(broken: true);
            var doctor = new Doctor();

            var portMismatch = Outcomes(new[] { doctor.RunSingleTest(new PsdrTestRequest { Id = TestId.PortMismatch, PrintQueueName = "Office", Type = TestType.Common }) });
            UseMachine(broken: true);
            var deviceManager = Outcomes(new[] { doctor.RunSingleTest(new PsdrTestRequest { Id = TestId.DeviceManager, PrintQueueName = "Office", Type = TestType.Common }) });

            // The spooler of the broken machine is stopped, which every test reports and restarts.
            Assert.Equal("ProblemFound:SpoolerNotRunning,PortMismatchDetected,DeviceInstanceIsDisabled:StartSpoolerService=Fixed,DeviceEnable=Fixed,AssignMatchingPrinterPort=Fixed", portMismatch[TestId.PortMismatch]);
            Assert.Equal("ProblemFound:SpoolerNotRunning,DeviceInstanceIsDisabled:StartSpoolerService=Fixed,DeviceEnable=Fixed", deviceManager[TestId.DeviceManager]);
        }

        [Fact]
        public void AHealthyQueueHasNoProblemAndBadRequestsGiveTheirResults()
        {
            UseMachine(broken: false);
            var doctor = new Doctor();

            PsdrTestResponse healthy = doctor.RunSingleTest(new PsdrTestRequest { Id = TestId.PrinterOffline, PrintQueueName = "Office", Type = TestType.Common });
            PsdrTestResponse unknownQueue = doctor.RunSingleTest(new PsdrTestRequest { Id = TestId.PrintSpooler, PrintQueueName = "Nowhere", Type = TestType.Common });
            PsdrTestResponse invalidTest = doctor.RunSingleTest(new PsdrTestRequest { Id = (TestId)99, PrintQueueName = "Office", Type = TestType.Common });

            Assert.Equal(DiagnoseResult.NoProblemFound, healthy.DiagnoseInfo.Result);
            Assert.Equal(DiagnoseResult.InvalidPrintQueueName, unknownQueue.DiagnoseInfo.Result);
            Assert.Equal(DiagnoseResult.InvalidTestId, invalidTest.DiagnoseInfo.Result);
            Assert.All(doctor.PerformCloudTriggeredSelfHealing("payload"), r => Assert.Equal(DiagnoseResult.InvalidPrintQueueName, r.DiagnoseInfo.Result));
        }
    
        [Fact]
        public void TheSerialNumberFormFindsItsQueue()
        {
            UseMachine(broken: false);
            var request = new PsdrTestRequest { Id = TestId.PrintSpooler, SerialNumber = "CN12345678", Type = TestType.Common };

            PsdrTestResponse response = new Doctor().RunSingleTest(request);

            Assert.Equal("Office", request.PrintQueueName);
            Assert.Equal(DiagnoseResult.NoProblemFound, response.DiagnoseInfo.Result);
        }

        [Fact]
        public void DiscoveryFindsTheUsbAndWsdPrintersOfTheMachine()
        {
            UseMachine(broken: false);

            var printers = new Doctor().DiscoverOnlinePrinters();

            Assert.Equal(new[] { "Usb|HP LaserJet M110w|||3F0", "Network|HP LaserJet Pro M404dn|127.0.0.12|NPI1A2B3C|" + Uuid },
                printers.Select(p => $"{p.Connection}|{p.ModelName}|{p.IpAddress}|{p.HostName}|" + (p.Connection == DeviceConnection.Usb ? p.VendorId.ToString("X") : p.UUId)));
        }

        [Fact]
        public void TheConnectivityCheckIsReportedAndCountedAndRunsAfterADiagnose()
        {
            using (var supported = StartPrinter())
            using (var unsupported = new StandInPrinter(Printer.Replace("$UUID", Uuid).Replace("$ADDRESS", "127.0.0.13").Replace("$ICC", "false")))
            {
                UseMachine(broken: false);
                var doctor = new Doctor();
                doctor.Initialize(true, "app-icc");
                long start = new System.IO.FileInfo(Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil.LogFilePath).Length;

                doctor.PerformICCStatusCheck(unsupported.Address, "Office");
                doctor.RunSingleTest(new PsdrTestRequest { Id = TestId.PrintSpooler, PrintQueueName = "Office", Type = TestType.Common });
                string runCount = Ixvevo.PrintScanDoctor.Issues.Utils.RegistryUtil.GetRegistryValue(
                    @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\\Office\DSDriver", "PerformICCCheckRunCount");
                string logged = System.IO.File.ReadAllText(Ixvevo.PrintScanDoctor.Issues.Utils.LoggerUtil.LogFilePath).Substring((int)start);

                Assert.Contains("\"iccStatus\":\"notApplicable\"", logged);
                Assert.Contains("\"iccStatus\":\"connected\"", logged);
                Assert.StartsWith("1#", runCount);
            }
        }

        [Fact]
        public void LedmGivesThePrintersOtherAddress()
        {
            using (var printer = new StandInPrinter(Printer.Replace("$UUID", Uuid).Replace("$ADDRESS", "127.0.0.14").Replace("$ICC", "false"), "::1", 443))
            {
                Assert.Equal("127.0.0.14", new Doctor().GetIPV4AddressFromLEDM("::1"));
                Assert.Null(new Doctor().GetIPV4AddressFromLEDM("::2"));
            }
        }
    }
}
