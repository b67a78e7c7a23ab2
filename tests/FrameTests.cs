using System;
using System.Drawing;
using System.Windows.Forms;
using ElnoNia;
using Xunit;

namespace Tests
{
    public class FrameTests
    {
        [Fact]
        public void HomeAsksThenOpensAFreshWelcomePageThatResetsCommon()
        {
            Form before = WizardFrame.Home();
            Common.bPrivacy = true;
            Common.GBLProxyServer = "proxy.example";
            WizardFrame.Invoke(() => Common.dtGBLPrinterInput.Rows.Add(true, "127.0.0.1"));

            string caption = WizardFrame.Answer(() => WizardFrame.Raise(WizardFrame.Find("pnlBreadcrumbs", "pbHome")), DialogResult.Yes);

            Assert.Equal("System Health Apps Registration Utility", caption);
            Assert.True(WizardFrame.Invoke(() => before.IsDisposed && WizardFrame.Frame.MdiChildren.Length == 1 && WizardFrame.Frame.ActiveMdiChild is frmWelcome));
            Assert.False(Common.bPrivacy);
            Assert.Equal("", Common.GBLProxyServer);
            Assert.Equal(0, Common.dtGBLPrinterInput.Rows.Count);
        }

        [Fact]
        public void CloseAnsweredNoKeepsTheProgramOpen()
        {
            WizardFrame.Home();
            string caption = WizardFrame.Answer(() => WizardFrame.Raise(WizardFrame.Find("pnlMainTitle", "pbClose")), DialogResult.No);

            Assert.Equal("System Health Apps Registration Utility", caption);
            Assert.True(WizardFrame.Invoke(() => WizardFrame.Frame.Visible && !WizardFrame.Frame.IsDisposed));
        }

        [Fact]
        public void DraggingTheTitleMovesTheFrame()
        {
            Control title = WizardFrame.Find("pnlMainTitle", "lblTitle");
            Point start = WizardFrame.Invoke(() => WizardFrame.Frame.Location);

            WizardFrame.Raise(title, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
            WizardFrame.Raise(title, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, 60, 40, 0));
            WizardFrame.Raise(title, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 60, 40, 0));
            Point moved = WizardFrame.Invoke(() => WizardFrame.Frame.Location);
            WizardFrame.Raise(title, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 90, 90, 0));

            Assert.Equal(new Point(start.X + 50, start.Y + 30), moved);
            Assert.Equal(moved, WizardFrame.Invoke(() => WizardFrame.Frame.Location));
        }

        [Fact]
        public void AboutShowsTheVersionAndBackReturnsToThePageThatWasActive()
        {
            Control info = WizardFrame.Find("pnlBreadcrumbs", "pbInformation");
            Form page = WizardFrame.Home();

            WizardFrame.Raise(info);
            WizardFrame.Settle();
            Form about = WizardFrame.Invoke(() => WizardFrame.Frame.ActiveMdiChild);
            string version = WizardFrame.Invoke(() => about.Controls["lblVersion"].Text);
            bool infoEnabledOnAbout = WizardFrame.Invoke(() => info.Enabled);
            WizardFrame.Invoke(() => { ((Button)about.Controls["btnBack"]).PerformClick(); return 0; });
            WizardFrame.Settle();

            Assert.IsType<frmAbout>(about);
            Assert.Equal("Version 1.0.0", version);
            Assert.False(infoEnabledOnAbout);
            Assert.True(WizardFrame.Invoke(() => about.IsDisposed && WizardFrame.Frame.ActiveMdiChild == page && info.Enabled));
        }

        [Fact]
        public void AboutWithNoPageOpenReturnsToANewWelcomePageInTheFrame()
        {
            WizardFrame.Home();
            WizardFrame.Invoke(() => { foreach (Form child in WizardFrame.Frame.MdiChildren) child.Close(); return 0; });

            WizardFrame.Raise(WizardFrame.Find("pnlBreadcrumbs", "pbInformation"));
            WizardFrame.Settle();
            WizardFrame.Invoke(() => { ((Button)WizardFrame.Frame.ActiveMdiChild.Controls["btnBack"]).PerformClick(); return 0; });
            WizardFrame.Settle();

            Assert.True(WizardFrame.Invoke(() => WizardFrame.Frame.ActiveMdiChild is frmWelcome && WizardFrame.Frame.ActiveMdiChild.MdiParent == WizardFrame.Frame));
        }
    }
}
