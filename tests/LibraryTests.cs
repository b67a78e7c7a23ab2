using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ixvevo.Bridge.Client.SDKs.WindowsNTSDK;
using Ixvevo.PrintScanDoctor.Enums;
using Ixvevo.PrintScanDoctor.FunctionProvider;
using Ixvevo.PrintScanDoctor.Issues.Utils;
using Xunit;
using Doctor = Ixvevo.PrintScanDoctor.PrintScanDoctor;

namespace Tests
{
    /// <summary>The library's jobs through PrintScanDoctor against a stand-in machine.</summary>
    public class LibraryTests
    {
        private const string Profile = @"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\NetworkList\\Profiles\\{1}";

        private const string Machine = @"{
  'elevatedService': { 'name': 'PsdrElevatedService', 'version': '1.4.0.0', 'elevationAnswer': 'ANSWER' },
  'services': [ { 'name': 'PsdrElevatedService', 'state': SERVICE, 'startupType': 2 }, { 'name': 'Spooler', 'state': 1, 'startupType': 2 },
                { 'name': 'WlanSvc', 'state': 4, 'startupType': 2 } ],
  'registry': { '" + Profile + @"': { 'NameType': { 'dataType': 4, 'valueData': 71 }, 'Category': { 'dataType': 4, 'valueData': 1 } } },
  'wifi': { 'passphrase': 'wifi-secret' },
  'installedApps': [ 'AppFamily_1' ],
  'ports': [ { 'name': 'WSD-1', 'description': 'WSD Port' }, { 'name': 'RQ', 'description': 'Local Port' } ],
  'drivers': [ { 'name': 'U', 'version': '61.2.3.4', 'infPath': 'u.inf' } ],
  'printQueues': [
    { 'name': 'Office', 'portName': 'WSD-1', 'driverName': 'D', 'deviceInstanceId': 'SWD\\PRINTENUM\\{1}', 'isDefault': true, 'isRoamQueue': false, 'roamQueuePortName': '' },
    { 'name': 'Roam', 'portName': 'RQ', 'driverName': 'U', 'deviceInstanceId': 'SWD\\PRINTENUM\\{2}', 'isDefault': false, 'isRoamQueue': true, 'roamQueuePortName': '#RQ#' },
    { 'name': 'Microsoft Print to PDF', 'portName': 'PORTPROMPT:', 'driverName': 'P', 'deviceInstanceId': 'SWD\\PRINTENUM\\{3}', 'isDefault': false } ]
}";

        private static void UseMachine(string answer = "Accepted", int serviceState = 4, string version = "1.4.0.0")
        {
            StandIn.Machine(Machine.Replace("ANSWER", answer).Replace("SERVICE", serviceState.ToString()).Replace("1.4.0.0", version));
        }

        private static string Names()
        {
            return string.Join(",", Doctor.GetInstalledSystemPrintQueues().Select(q => q.Name + (q.IsDefault ? "*" : "") + (q.IsRoamQueue ? "R" : "")));
        }

        [Fact]
        public void SettingsReachTelemetryAndVerbosityTheLog()
        {
            UseMachine();
            var doctor = new Doctor();
            doctor.Initialize(true, "app-42");
            Doctor.EnableVerbosity(true);
            long start = new FileInfo(LoggerUtil.LogFilePath).Length;

            doctor.DeletePrintQueue("Office");
            Doctor.EnableVerbosity(false);
            string logged = File.ReadAllText(LoggerUtil.LogFilePath).Substring((int)start);

            Assert.Contains("Telemetry Deletion", logged);
            Assert.Contains("\"appInstanceId\":\"app-42\"", logged);
            Assert.Contains("ENTRY", logged);
        }

        [Fact]
        public void TheElevatedServiceGatesTheCallsBehindIt()
        {
            UseMachine(version: "0.9.0.0");
            bool tooOld = new Doctor().CanRunDiagnostics();
            UseMachine(answer: "Declined", serviceState: 1);
            bool running = Doctor.IsPsdrServiceRunning();
            StartPSDrNTServiceResult declined = new Doctor().StartPSDrNTService();
            bool setDefault = new Doctor().SetDefaultPrintQueue("Roam");
            UseMachine(serviceState: 1);

            Assert.False(tooOld);
            Assert.False(running);
            Assert.Equal(StartPSDrNTServiceResult.UserDeclinedUAC, declined);
            Assert.False(setDefault);
            Assert.Equal(StartPSDrNTServiceResult.Success, new Doctor().StartPSDrNTService());
            Assert.True(Doctor.IsPsdrServiceRunning() && new Doctor().CanRunDiagnostics());
            Assert.Equal("1.4.0.0", Doctor.GetNTServiceVersion());
            Assert.Equal(typeof(Doctor).Assembly.GetName().Version.ToString(), Doctor.GetVersion());
        }

        [Fact]
        public void EnsureSpoolerRunningStartsAStoppedSpooler()
        {
            UseMachine();

            new Doctor().EnsureSpoolerRunning();

            Assert.Equal(NTServiceState.ENServiceRunning, WindowsNTHelper.GetNTServiceStatusAsync("Spooler").Result);
        }

        [Fact]
        public void PrintQueuesAreListedMadeDefaultAndDeleted()
        {
            UseMachine();
            var doctor = new Doctor();

            string before = Names();
            bool madeDefault = doctor.SetDefaultPrintQueue("Roam");
            bool deleted = doctor.DeletePrintQueue("Office");

            Assert.Equal("Office*,RoamR,Microsoft Print to PDF", before);
            Assert.True(madeDefault && deleted);
            Assert.Equal("Roam*R,Microsoft Print to PDF", Names());
            Assert.Equal(new[] { "Roam", "Microsoft Print to PDF" }, Doctor.GetInstalledPrintQueues());
            Assert.False(doctor.DeletePrintQueue(""));
        }

        [Fact]
        public void TheRoamQueueIsFoundMadeDefaultAndDeleted()
        {
            UseMachine();
            var doctor = new Doctor();

            bool installed = doctor.IsRoamQueueInstalled(out string name, out string driverVersion);
            PsdrBoolResult wasDefault = doctor.IsRoamQueueInstalledAndSetAsDefault();
            PsdrBoolResult madeDefault = doctor.SetRoamQueueAsDefault();
            PsdrBoolResult isDefault = doctor.IsRoamQueueInstalledAndSetAsDefault();
            bool deleted = doctor.DeleteRoamQueue();

            Assert.True(installed);
            Assert.Equal(new[] { "Roam", "61.2.3.4" }, new[] { name, driverVersion });
            Assert.Equal(new[] { PsdrBoolResult.False, PsdrBoolResult.True, PsdrBoolResult.True }, new[] { wasDefault, madeDefault, isDefault });
            Assert.True(deleted);
            Assert.False(doctor.IsRoamQueueInstalled());
            Assert.False(doctor.IsRoamQueueInstalled(out string none));
        }

        [Fact]
        public void WifiCategoryIsReadAndSetButNeverToDomain()
        {
            UseMachine();
            var doctor = new Doctor();

            PsdrWifiNetworkCategory before = doctor.GetWifiNetworkCategory().Category;
            PsdrNetworkCategoryResult setPublic = doctor.SetWifiNetworkCategory(PsdrWifiNetworkCategory.Public).Result;
            PsdrNetworkCategoryResult setDomain = doctor.SetWifiNetworkCategory(PsdrWifiNetworkCategory.Domain).Result;

            Assert.Equal(PsdrWifiNetworkCategory.Private, before);
            Assert.Equal(PsdrNetworkCategoryResult.Success, setPublic);
            Assert.Equal(PsdrNetworkCategoryResult.CannotSetToDomainNW, setDomain);
            Assert.Equal(PsdrWifiNetworkCategory.Public, doctor.GetWifiNetworkCategory().Category);
            Assert.Equal("wifi-secret", doctor.GetWirelessPassphrase().Passphrase);
        }

        [Fact]
        public void UserTypeIsWrittenAndReadBack()
        {
            UseMachine();
            var doctor = new Doctor();

            PsdrGetUserTypeResult missing = doctor.GetUserType().Result;
            bool set = doctor.SetUserType(UserType.Business);
            PsdrUserTypeResponse read = doctor.GetUserType();

            Assert.Equal(PsdrGetUserTypeResult.RegistryKeyPathDoesNotExist, missing);
            Assert.True(set);
            Assert.Equal(PsdrGetUserTypeResult.Success, read.Result);
            Assert.Equal(UserType.Business, read.UserType);
        }

        [Fact]
        public void MonitorTasksComeChangeAndGo()
        {
            UseMachine();
            var doctor = new Doctor();

            PsdrRegisterMonitorResult registered = doctor.RegisterMonitorService().Result;
            var created = doctor.CreateOrUpdateScheduledTask(("{ 'taskList': [ { 'taskName': 'Extra', 'taskFolderHierarchy': 'Tests', 'operationOnTask': 0, 'execActionPath': 'monitor.exe' },"
                + " { 'taskName': 'NoOperation' } ] }").Replace('\'', '"'));
            PsdrGetTaskPropertiesResponse properties = doctor.GetTaskProperties("Printer Health Monitor");
            PsdrGetTaskPropertiesResult unknown = doctor.GetTaskProperties("No Such Task").Result;
            PsdrUnregisterMonitorResult unregistered = doctor.UnregisterMonitorService().Result;
            PsdrGetTaskPropertiesResult afterUnregister = doctor.GetTaskProperties("Printer Health Monitor").Result;

            Assert.Equal(PsdrRegisterMonitorResult.Success, registered);
            Assert.Equal("Extra:Success,:InternalError", string.Join(",", created.Select(r => r.TaskName + ":" + r.Result)));
            Assert.Equal(PsdrGetTaskPropertiesResult.Success, properties.Result);
            Assert.Equal(DateTime.Now.ToString("dd/MM/yyyy"), properties.TaskProperties.RegisteredDateTime);
            Assert.Equal(PsdrGetTaskPropertiesResult.FailedInternalError, unknown);
            Assert.Equal(PsdrUnregisterMonitorResult.Success, unregistered);
            Assert.Equal(PsdrGetTaskPropertiesResult.FailedInternalError, afterUnregister);
            Assert.Equal(PsdrBoolResult.True, doctor.IsAppInstalled("AppFamily_1"));
            Assert.Equal(PsdrBoolResult.False, doctor.IsAppInstalled("AppFamily_2"));
            doctor.UnInstallNTServiceAndMonitor();
            Assert.False(Doctor.IsPsdrServiceRunning());
        }

        [Fact]
        public void FirmwareUpgradeAnswersAsWritten()
        {
            Assert.Equal(FWUpdate.Failed_Other, new Doctor().PerformPrinterFirmwareUpgrade("Office", "fw.bin"));
        }

        [Fact]
        public void RunCommandRunsANamedServiceFunction()
        {
            UseMachine();
            var provider = new HallasanProvider();

            string ports = provider.RunCommand("GetPrinterPortsList", "{}");
            var unknown = Assert.Throws<AggregateException>(() => provider.RunCommand("NoSuchFunction", "{}"));

            Assert.Equal("[{\"portName\":\"WSD-1\",\"portDescription\":\"WSD Port\"},{\"portName\":\"RQ\",\"portDescription\":\"Local Port\"}]", ports);
            Assert.Contains("function NoSuchFunction is not supported", unknown.InnerException.Message);
        }
    }
}
