using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ElnoNia;
using Xunit;

namespace Tests
{
    /// <summary>Identify Devices (W7-W10) and Add Devices (W11), reached as the user reaches them.</summary>
    public class DevicePageTests
    {
        private const string Printer = @"{ 'model': 'HP LaserJet M404', 'serialNumber': 'CN1', 'uuid': 'u1', 'hostName': 'NPI1', 'ipv4': '127.0.0.1',
  'ewsPassword': 'secret', 'proxyServer': '', 'proxyPort': 0 }";

        private static void Click(Form page, string button)
        {
            WizardFrame.Invoke(() => { ((Button)page.Controls[button]).PerformClick(); return 0; });
            WizardFrame.Settle();
        }

        private static void Type(Form page, string box, string text)
        {
            WizardFrame.Invoke(() => page.Controls[box].Text = text);
        }

        /// <summary>Waits until the page's long-running button is enabled again.</summary>
        private static void WaitFor(Form page, string button, int seconds)
        {
            for (int i = 0; i < seconds * 10 && !WizardFrame.Invoke(() => page.Controls[button].Enabled); i++)
            {
                Thread.Sleep(100);
            }
            WizardFrame.Settle();
        }

        private static string[] Rows(params string[] columns)
        {
            return WizardFrame.Invoke(() => Common.dtGBLPrinterInput.Rows.Cast<DataRow>()
                .Select(r => string.Join("|", columns.Select(c => r[c].ToString()))).ToArray());
        }

        /// <summary>Home, then Welcome, Disclosures (both consents) and Network Config with the proxy.</summary>
        private static Form OpenIdentifyDevices(string proxyServer = "", string proxyPort = "")
        {
            Click(WizardFrame.Home(), "btnContinue");
            Form disclosures = WizardFrame.Invoke(() => WizardFrame.Frame.ActiveMdiChild);
            WizardFrame.Invoke(() => ((CheckBox)disclosures.Controls["chkTermsOfUse"]).Checked = ((CheckBox)disclosures.Controls["chkPrivacy"]).Checked = true);
            Click(disclosures, "btnContinue");
            Form network = WizardFrame.Invoke(() => WizardFrame.Frame.ActiveMdiChild);
            Type(network, "txtProxyServer", proxyServer);
            Type(network, "txtProxyPort", proxyPort);
            Click(network, "btnContinue");
            return WizardFrame.Invoke(() => WizardFrame.Frame.ActiveMdiChild);
        }

        private static void AddByHand(Form page, string ip, string host, string password)
        {
            Type(page, "txtIP", ip);
            Type(page, "txtHost", host);
            Type(page, "txtPassword", password);
            Click(page, "btnAdd");
        }

        [Fact]
        public void ScanListsTheNetworkPrintersOfTheMachine()
        {
            StandIn.Machine(@"{ 'wsdDevices': [
  { 'uuid': 'a1', 'name': 'HP LaserJet Pro M404dn (NPI1A2B3C)', 'ipAddress': '127.0.0.2' },
  { 'uuid': 'b2', 'name': 'HP OfficeJet Pro 9010 (NPI9F8E7D)', 'ipAddress': '127.0.0.3' } ] }");
            Form page = OpenIdentifyDevices();

            Click(page, "btnScan");
            WaitFor(page, "btnScan", 60);

            Assert.Equal(new[] { "127.0.0.2|NPI1A2B3C|HP LaserJet Pro M404dn", "127.0.0.3|NPI9F8E7D|HP OfficeJet Pro 9010" }, Rows("PrinterIP", "HostName", "Model"));
            Assert.IsType<frmIdentifyDevices>(page);
        }

        [Fact]
        public void TemplateSavesAndADeviceListLoadsWhileAnEmptyFileIsRefused()
        {
            Form page = OpenIdentifyDevices();
            string template = Path.Combine(KnownFolders.GetDownloadPath(), Common.UploadFileName);
            string list = Path.Combine(Path.GetTempPath(), "devices-" + Guid.NewGuid().ToString("N") + ".csv");
            string empty = list + ".empty.csv";
            File.WriteAllText(list, "PrinterIP,HostName,EWSPwd\n10.0.0.5,NPI5,pw5\n10.0.0.6,NPI6,pw6\n");
            File.WriteAllText(empty, "");
            Action<Form> open(string file) => dialog =>
            {
                dialog.Controls.Cast<Control>().OfType<ComboBox>().First(c => c.Text == "").Text = file;
                dialog.Controls.Cast<Control>().OfType<Button>().First(b => b.Text == "Open").PerformClick();
            };

            WizardFrame.Respond(() => ((Button)page.Controls["btnTemplate"]).PerformClick(), box => box.DialogResult = DialogResult.OK);
            string[] refused = WizardFrame.Respond(() => ((Button)page.Controls["btnUpload"]).PerformClick(), open(empty), box => box.DialogResult = DialogResult.OK);
            WizardFrame.Respond(() => ((Button)page.Controls["btnUpload"]).PerformClick(), open(list));

            Assert.Equal("PrinterIP,HostName,EWSPwd", File.ReadAllText(template).Trim());
            Assert.Equal(2, refused.Length);
            Assert.Equal(new[] { "10.0.0.5|NPI5", "10.0.0.6|NPI6" }, Rows("PrinterIP", "HostName"));
        }

        [Fact]
        public void DevicesAreAddedAndEditedByHandButNotWithoutAnAddress()
        {
            Form page = OpenIdentifyDevices();

            string refused = WizardFrame.Answer(() => AddByHand(page, "", "NPI0", "pw"), DialogResult.OK);
            AddByHand(page, "10.0.0.7", "NPI7", "pw7");
            WizardFrame.Raise(page.Controls["grdDevices"], "OnCellContentClick", new DataGridViewCellEventArgs(0, 0));
            string[] editing = WizardFrame.Invoke(() => new[] { page.Controls["txtIP"].Text, page.Controls["txtPassword"].Text });
            AddByHand(page, "10.0.0.8", "NPI8", "pw8");

            Assert.Equal("System Health Apps Registration Utility", refused);
            Assert.Equal(new[] { "10.0.0.7", "pw7" }, editing);
            Assert.Equal(new[] { "10.0.0.8|NPI8" }, Rows("PrinterIP", "HostName"));
        }

        [Fact]
        public void CheckTellsEachDevicesPasswordValidOrWrong()
        {
            using (var printer = new StandInPrinter(Printer))
            {
                Form page = OpenIdentifyDevices();
                AddByHand(page, printer.Address, "right", "secret");
                AddByHand(page, printer.Address, "wrong", "guess");

                Click(page, "btnCheck");
                WaitFor(page, "btnCheck", 30);

                Assert.Equal(new[] { "right|Valid|", "wrong|Failed|Wrong Password" }, Rows("HostName", "Status", "Reason"));
            }
        }

        [Fact]
        public void AddDevicesPushesTheProxyToEachCheckedDeviceAndReportsAStoppedOne()
        {
            using (var reached = new StandInPrinter(Printer))
            {
                var stopped = new StandInPrinter(Printer);
                Form page = OpenIdentifyDevices("proxy.example", "8080");
                AddByHand(page, reached.Address, "reached", "secret");
                AddByHand(page, stopped.Address, "stopped", "secret");
                Click(page, "btnCheck");
                WaitFor(page, "btnCheck", 30);
                stopped.Dispose();
                Click(page, "btnContinue");
                Form add = WizardFrame.Invoke(() => WizardFrame.Frame.ActiveMdiChild);

                Click(add, "btnAdd");
                WaitFor(add, "btnAdd", 30);

                Assert.Equal(new[] { "reached|Added", "stopped|Failed" }, Rows("HostName", "Status"));
                Assert.NotEqual("", Rows("Reason")[1]);
                Assert.Equal("proxy.example", DeviceProxy.GetCurrentDeviceProxyServerSettings(reached.Address).Result["proxyserver"]);
            }
        }

        [Fact]
        public void WithNoProxyConfiguredNothingIsPushed()
        {
            using (var printer = new StandInPrinter(Printer))
            {
                Form page = OpenIdentifyDevices();
                AddByHand(page, printer.Address, "device", "secret");
                Click(page, "btnCheck");
                WaitFor(page, "btnCheck", 30);
                Click(page, "btnContinue");
                Form add = WizardFrame.Invoke(() => WizardFrame.Frame.ActiveMdiChild);

                Click(add, "btnAdd");
                WaitFor(add, "btnAdd", 30);

                Assert.Equal(new[] { "Valid|No proxy server is configured; nothing was sent." }, Rows("Status", "Reason"));
                Assert.Equal("0", DeviceProxy.GetCurrentDeviceProxyServerSettings(printer.Address).Result["proxyport"]);
            }
        }
    }
}
