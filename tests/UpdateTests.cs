using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class UpdateTests
    {
        private static readonly Action ShowFrame = () => WizardFrame.Raise(WizardFrame.Frame, "OnShown");

        /// <summary>Publishes version.txt and ElnoNia.Setup.exe on the address tests/App.config names.</summary>
        private static HttpListener Publish(string version, int setupStatus = 200)
        {
            // The frame starts (and checks once on its own) before anything is published.
            WizardFrame.Settle();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8781/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                    bool isVersion = context.Request.Url.AbsolutePath == "/version.txt";
                    context.Response.StatusCode = isVersion ? 200 : setupStatus;
                    byte[] body = Encoding.ASCII.GetBytes(isVersion ? version : "unsigned setup");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        [Fact]
        public void ANewerVersionIsDownloadedToTheChosenPathAndDeletedWhenItsSignatureFails()
        {
            string path = Path.Combine(Path.GetTempPath(), "ElnoNia.Setup." + Guid.NewGuid().ToString("N") + ".exe");
            bool downloaded = false;
            var watcher = new FileSystemWatcher(Path.GetTempPath(), Path.GetFileName(path)) { EnableRaisingEvents = true };
            watcher.Created += (s, e) => downloaded = true;
            string[] captions;
            Action<Form> yes = box => box.DialogResult = DialogResult.Yes;
            Action<Form> saveToPath = dialog =>
            {
                dialog.Controls.Cast<Control>().OfType<ComboBox>().First(c => c.Text == "ElnoNia.Setup.exe").Text = path;
                dialog.Controls.Cast<Control>().OfType<Button>().First(b => b.Text == "Save").PerformClick();
            };
            using (Publish("99.0.0.0"))
            {
                captions = WizardFrame.Respond(ShowFrame, yes, saveToPath);
            }
            Thread.Sleep(500);
            string[] failedCaptions;
            using (Publish("99.0.0.0", 500))
            {
                failedCaptions = WizardFrame.Respond(ShowFrame, yes, saveToPath, box => box.DialogResult = DialogResult.OK);
            }

            Assert.Equal("System Health Apps Registration Utility", captions[0]);
            Assert.Equal(2, captions.Length);
            Assert.True(downloaded);
            Assert.False(File.Exists(path));
            // A server error is told in a message of its own and leaves no file.
            Assert.Equal(3, failedCaptions.Length);
            Assert.Equal("System Health Apps Registration Utility", failedCaptions[2]);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public void NoNewerVersionOrNoServerBringsNoPrompt()
        {
            using (Publish("1.0.0.0"))
            {
                Assert.Empty(WizardFrame.Respond(ShowFrame, box => box.DialogResult = DialogResult.No));
            }
            Assert.Empty(WizardFrame.Respond(ShowFrame, box => box.DialogResult = DialogResult.No));
        }
    }
}
