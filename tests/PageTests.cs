using System.Windows.Forms;
using ElnoNia;
using Xunit;

namespace Tests
{
    public class PageTests
    {
        private static Form Page
        {
            get { return WizardFrame.Invoke(() => WizardFrame.Frame.ActiveMdiChild); }
        }

        private static void Click(Form page, string button)
        {
            WizardFrame.Invoke(() => { ((Button)page.Controls[button]).PerformClick(); return 0; });
            WizardFrame.Settle();
        }

        /// <summary>Home, answered Yes, then Continue on the fresh welcome page.</summary>
        private static Form OpenDisclosures()
        {
            Click(WizardFrame.Home(), "btnContinue");
            return Page;
        }

        [Fact]
        public void DisclosuresGoesOnOnlyWhenBothConsentsAreGiven()
        {
            Form disclosures = OpenDisclosures();
            WizardFrame.Invoke(() => ((CheckBox)disclosures.Controls["chkTermsOfUse"]).Checked = true);
            bool enabledWithOne = WizardFrame.Invoke(() => disclosures.Controls["btnContinue"].Enabled);
            WizardFrame.Invoke(() => ((CheckBox)disclosures.Controls["chkPrivacy"]).Checked = true);
            Click(disclosures, "btnContinue");

            Assert.IsType<frmDisclosures>(disclosures);
            Assert.False(enabledWithOne);
            Assert.True(Common.bTermsOfUse && Common.bPrivacy);
            Assert.IsType<frmNetworkConfig>(Page);
        }

        [Fact]
        public void NetworkConfigRefusesABadPortAndKeepsAGoodProxy()
        {
            Form disclosures = OpenDisclosures();
            WizardFrame.Invoke(() => ((CheckBox)disclosures.Controls["chkTermsOfUse"]).Checked = ((CheckBox)disclosures.Controls["chkPrivacy"]).Checked = true);
            Click(disclosures, "btnContinue");
            Form network = Page;
            WizardFrame.Invoke(() => { network.Controls["txtProxyServer"].Text = "proxy.example"; network.Controls["txtProxyPort"].Text = "70000"; return 0; });

            string refused = WizardFrame.Answer(() => ((Button)network.Controls["btnContinue"]).PerformClick(), DialogResult.OK);
            bool stayed = WizardFrame.Invoke(() => WizardFrame.Frame.ActiveMdiChild == network);
            WizardFrame.Invoke(() => network.Controls["txtProxyPort"].Text = "8080");
            Click(network, "btnContinue");

            Assert.Equal("System Health Apps Registration Utility", refused);
            Assert.True(stayed);
            Assert.Equal("proxy.example", Common.GBLProxyServer);
            Assert.Equal("8080", Common.GBLProxyPort);
            Assert.IsType<frmIdentifyDevices>(Page);
        }
    }
}
