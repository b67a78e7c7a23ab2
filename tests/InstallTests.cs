using System.IO;
using System.Linq;
using Ixvevo.PrintScanDoctor.Enums;
using Xunit;
using Doctor = Ixvevo.PrintScanDoctor.PrintScanDoctor;

namespace Tests
{
    /// <summary>Installing a network printer (L9) and the universal driver (L10).</summary>
    public class InstallTests
    {
        private const string Uuid = "4509a320-00a0-008f-00b6-002507510eca";

        private const string Machine = @"{
  'elevatedService': { 'name': 'PsdrElevatedService', 'version': '1.4.0.0', 'elevationAnswer': 'Accepted' },
  'services': [ { 'name': 'PsdrElevatedService', 'state': 4, 'startupType': 2 }, { 'name': 'Spooler', 'state': 4, 'startupType': 2 },
                { 'name': 'WlanSvc', 'state': 4, 'startupType': 2 }, { 'name': 'fdPHost', 'state': 4, 'startupType': 3 },
                { 'name': 'FDResPub', 'state': 4, 'startupType': 3 }, { 'name': 'wuauserv', 'state': 4, 'startupType': 3 } ],
  'registry': { 'HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\NetworkList\\Profiles\\{1}': {
      'NameType': { 'dataType': 4, 'valueData': 71 }, 'Category': { 'dataType': 4, 'valueData': 1 } } },
  'wsdDevices': [ { 'uuid': 'UUID', 'name': 'HP LaserJet Pro M404dn (NPI1A2B3C)', 'ipAddress': '127.0.0.12', 'serialNumber': 'CN1',
                    'modelName': 'HP LaserJet Pro M404dn', 'modelNumber': 'M404dn', 'driverName': 'HP Universal Printing PCL 6' } ],
  'ports': [], 'printQueues': [], 'drivers': []
}";

        private static void UseMachine()
        {
            StandIn.Machine(Machine.Replace("UUID", Uuid));
        }

        [Fact]
        public void ANetworkPrinterIsInstalledByAddressAndUuidAndBadInputIsRefused()
        {
            UseMachine();
            var doctor = new Doctor();

            PsdrInstallPrinterResponse installed = doctor.InstallPrinterDevice(new PsdrInstallRequest { IpAddress = "127.0.0.12", UUId = Uuid });
            PsdrInstallResult badAddress = doctor.InstallPrinterDevice(new PsdrInstallRequest { IpAddress = "300.1.1.1" }).Result;
            PsdrInstallResult badUuid = doctor.InstallPrinterDevice(new PsdrInstallRequest { UUId = "not-a-uuid" }).Result;

            Assert.Equal(PsdrInstallResult.Success, installed.Result);
            Assert.Equal("HP LaserJet Pro M404dn", installed.PrintQueueName);
            Assert.Equal(NetworkCategory.Wifi, installed.NetworkCategory);
            Assert.Contains("HP LaserJet Pro M404dn", Doctor.GetInstalledPrintQueues());
            Assert.Equal(PsdrInstallResult.InvalidIPaddress, badAddress);
            Assert.Equal(PsdrInstallResult.InvalidUUID, badUuid);
        }

        [Fact]
        public void ANetworkPrinterIsInstalledByItsUuidAloneOnWifiAndOnAWiredNetwork()
        {
            UseMachine();
            PsdrInstallPrinterResponse onWifi = new Doctor().InstallPrinterDevice(new PsdrInstallRequest { UUId = Uuid });
            bool installedOnWifi = Doctor.GetInstalledPrintQueues().Contains("HP LaserJet Pro M404dn");
            StandIn.Machine(Machine.Replace("UUID", Uuid).Replace("'valueData': 71", "'valueData': 6"));
            PsdrInstallPrinterResponse wired = new Doctor().InstallPrinterDevice(new PsdrInstallRequest { UUId = Uuid });

            Assert.Equal(PsdrInstallResult.Success, onWifi.Result);
            Assert.True(installedOnWifi);
            Assert.Equal(PsdrInstallResult.Success, wired.Result);
            Assert.Equal(NetworkCategory.Unknown, wired.NetworkCategory);
            Assert.Contains("HP LaserJet Pro M404dn", Doctor.GetInstalledPrintQueues());
        }

        [Fact]
        public void TheUniversalDriverIsDownloadedInstalledAndKeptCurrent()
        {
            UseMachine();
            var doctor = new Doctor();
            using (var server = new StandInDriverServer())
            {
                SmartDriverPackageInfo info = doctor.DownloadSmartDriverPackageInfo();
                PsdrDownloadSmartDriverResponse download = doctor.DownloadSmartDriver(false);
                bool downloaded = File.Exists(download.PackageInfo.DriverPackageDownloadPath);
                PsdrInstallPrinterResponse install = doctor.InstallSmartDriver();
                PsdrDownloadSmartDriverResponse downloadWithRoamQueue = doctor.DownloadSmartDriver();
                PsdrInstallResult current = doctor.UpgradeSmartDriver().Result;
                PsdrInstallDXPResult metadata = doctor.InstallSmartDriverDeviceMetadataPackage().Result;
                string served = Doctor.DownloadFile("https://127.0.0.1:8744/SmartDriverPackageInfo.xml");

                Assert.Equal(new[] { "Universal Printing Driver", "Universal Print Queue", "61.300.1.0" }, new[] { info.DriverName, info.RQueueName, info.DriverVersion });
                Assert.Equal(PsdrInstallResult.Success, download.Result);
                Assert.True(downloaded);
                Assert.Equal(PsdrInstallResult.Success, install.Result);
                Assert.True(doctor.IsRoamQueueInstalled(out string roamQueue, out string version));
                Assert.Equal(new[] { "Universal Print Queue", "61.300.1.0" }, new[] { roamQueue, version });
                Assert.Equal(PsdrBoolResult.True, doctor.IsRoamQueueInstalledAndSetAsDefault());
                Assert.Equal(PsdrInstallResult.DriverDownloadFailed, downloadWithRoamQueue.Result);
                Assert.Equal(PsdrInstallResult.NoUpdateAvailable, current);
                Assert.Equal(PsdrInstallDXPResult.Success, metadata);
                Assert.Contains("<QUEUE>Universal Print Queue</QUEUE>", served);
            }
            using (new StandInDriverServer(xml => xml.Replace("61.300.1.0", "61.x").Replace(">false<", ">true<")))
            {
                // A package version that cannot be read fails the upgrade; it is not reported as done.
                Assert.Equal(PsdrInstallResult.FailedInternalError, doctor.UpgradeSmartDriver().Result);
            }
            using (var newer = new StandInDriverServer(xml => xml.Replace("61.300.1.0", "61.301.0.0")))
            {
                File.WriteAllText(Path.Combine(newer.Folder, "unidriver.inf"), "DriverVer = 07/01/2026, 61.301.0.0\r\n");
                PsdrInstallResult upgraded = doctor.UpgradeSmartDriver().Result;

                Assert.Equal(PsdrInstallResult.Success, upgraded);
            }
        }

        [Fact]
        public void AFailedStepIsReportedAsAFailure()
        {
            UseMachine();
            using (new StandInDriverServer(xml => xml.Replace(">unidriver.inf<", ">missing.inf<")))
            {
                PsdrInstallPrinterResponse install = new Doctor().InstallSmartDriver();

                Assert.Equal(PsdrInstallResult.DriverStagingFailed, install.Result);
                Assert.False(new Doctor().IsRoamQueueInstalled());
            }
            using (var damaged = new StandInDriverServer())
            {
                File.WriteAllText(Path.Combine(damaged.Folder, "UPD.zip"), "not an archive");
                PsdrInstallPrinterResponse install = new Doctor().InstallSmartDriver();

                Assert.Equal(PsdrInstallResult.FailedInternalError, install.Result);
                Assert.False(new Doctor().IsRoamQueueInstalled());

                // The elevated service's own refusal is reported, not an existing roam queue.
                StandIn.Machine(Machine.Replace("'PsdrElevatedService', 'state': 4", "'PsdrElevatedService', 'state': 1").Replace("Accepted", "Declined"));
                PsdrInstallResult declined = new Doctor().InstallSmartDriver().Result;
                // The library keeps the last answer to the prompt until it asks again.
                UseMachine();
                new Doctor().StartPSDrNTService();

                Assert.Equal(PsdrInstallResult.UserDeclinedUAC, declined);
            }
        }
    }
}
