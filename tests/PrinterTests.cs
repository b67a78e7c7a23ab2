using System;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using ElnoNia;
using Xunit;
using Doctor = Ixvevo.PrintScanDoctor.PrintScanDoctor;

namespace Tests
{
    public class PrinterTests
    {
        private const string Description = @"{ 'model': 'HP LaserJet M404', 'serialNumber': 'CN1', 'uuid': '4509a320-00a0-008f-00b6-002507510eca',
  'hostName': 'NPI1', 'ipv4': '127.0.0.2', 'ipv6': 'fe80::a2b1:c2ff:fed3:e4f5', 'ewsPassword': 'secret', 'proxyServer': 'old.example', 'proxyPort': 3128 }";

        private static void SignIn(string password)
        {
            DeviceProxy.m_SnmpOverHttpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes("admin:" + password)));
        }

        [Fact]
        public void ProxySettingsAreReadSetAndReadBack()
        {
            using (var printer = new StandInPrinter(Description))
            {
                SignIn("secret");

                var before = DeviceProxy.GetCurrentDeviceProxyServerSettings(printer.Address).Result;
                DeviceProxy.SetCurrentDeviceProxyServerSettings(printer.Address, "proxy.example", "8080").Wait();
                var after = DeviceProxy.GetCurrentDeviceProxyServerSettings(printer.Address).Result;

                Assert.Equal(new[] { "old.example", "3128" }, new[] { before["proxyserver"], before["proxyport"] });
                Assert.Equal(new[] { "proxy.example", "8080" }, new[] { after["proxyserver"], after["proxyport"] });
            }
        }

        [Fact]
        public void PasswordCheckTellsTheRightPasswordFromAWrongOne()
        {
            using (var printer = new StandInPrinter(Description))
            {
                // An instance let go of leaves the shared client open for the checks after it.
                new DeviceProxy().Dispose();
                SignIn("secret");
                string right = DeviceProxy.IsDevicePwdValid(printer.Address).Result;
                SignIn("guess");
                string wrong = DeviceProxy.IsDevicePwdValid(printer.Address).Result;

                Assert.Equal("Valid", right);
                Assert.Equal("Wrong Password", wrong);
            }
        }

        [Fact]
        public void LedmPagesGiveThePrintersIPv6Address()
        {
            using (var printer = new StandInPrinter(Description))
            {
                Assert.Equal("fe80::a2b1:c2ff:fed3:e4f5", new Doctor().GetIPV6AddressFromLEDM(printer.Address));
                // The device's self-signed certificate is accepted for that read alone, not for the whole process.
                Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
            }
        }
    }
}
