#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace ElnoNia
{
    /// <summary>
    /// Network Config page of the wizard, shown as an MDI child: the proxy server and port that
    /// Add Devices pushes to the devices, kept in Common. Both empty means no proxy.
    /// </summary>
    public class frmNetworkConfig : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Label lblTitle;
        private Label lblInfo;
        private Label lblProxyServer;
        private TextBox txtProxyServer;
        private Label lblProxyPort;
        private TextBox txtProxyPort;
        private Button btnContinue;

        public frmNetworkConfig()
        {
            InitializeComponent();
        }

        private void frmNetworkConfig_Load(object sender, EventArgs e)
        {
            Form getParent = MdiParent;
            ((PictureBox)getParent.Controls["pnlBreadcrumbs"].Controls["pbBreadcrumbs"]).Image = Properties.Resources.BC3_Network;
            PictureBox homeIcon = (PictureBox)getParent.Controls["pnlBreadcrumbs"].Controls["pbHome"];
            homeIcon.Image = Properties.Resources.Home_Blue;
            homeIcon.Enabled = true;

            lblTitle.Text = Localization.Instance.GetTranslationFromKey("Pg_Network_Title");
            lblInfo.Text = Localization.Instance.GetTranslationFromKey("Pg_Network_Info");
            lblProxyServer.Text = Localization.Instance.GetTranslationFromKey("Pg_Network_ProxyServer");
            lblProxyPort.Text = Localization.Instance.GetTranslationFromKey("Pg_Network_ProxyPort");
            btnContinue.Text = Localization.Instance.GetTranslationFromKey("Button_Continue");

            txtProxyServer.Text = Common.GBLProxyServer;
            txtProxyPort.Text = Common.GBLProxyPort;
        }

        /// <summary>
        /// Keeps the proxy in Common and opens Identify Devices. With a server given, the port must
        /// be a number from 1 to 65535, else the page says so and stays.
        /// </summary>
        private void btnContinue_Click(object sender, EventArgs e)
        {
            string proxyServer = txtProxyServer.Text.Trim();
            string proxyPort = txtProxyPort.Text.Trim();
            int port;
            if (proxyServer != "" && (!int.TryParse(proxyPort, out port) || port < 1 || port > 65535))
            {
                MessageBox.Show(Localization.Instance.GetTranslationFromKey("Pg_Network_InvalidPort"), Localization.Instance.GetTranslationFromKey("App_Title"), MessageBoxButtons.OK);
                return;
            }
            Common.GBLProxyServer = proxyServer;
            Common.GBLProxyPort = proxyPort;

            frmIdentifyDevices frmIdentifyDevicesPage = new frmIdentifyDevices();

            frmIdentifyDevicesPage.FormBorderStyle = FormBorderStyle.None;
            frmIdentifyDevicesPage.MaximizeBox = false;
            frmIdentifyDevicesPage.MinimizeBox = false;
            frmIdentifyDevicesPage.StartPosition = FormStartPosition.CenterScreen;

            frmIdentifyDevicesPage.MdiParent = MdiParent;
            frmIdentifyDevicesPage.Show();
            this.Close();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            lblTitle = new Label();
            lblInfo = new Label();
            lblProxyServer = new Label();
            txtProxyServer = new TextBox();
            lblProxyPort = new Label();
            txtProxyPort = new TextBox();
            btnContinue = new Button();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Font = new Font("HP Simplified", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblTitle.Location = new Point(24, 31);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(947, 28);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Network Config";
            // 
            // lblInfo
            // 
            lblInfo.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblInfo.Location = new Point(29, 78);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(935, 80);
            lblInfo.TabIndex = 1;
            lblInfo.Text = "Enter the proxy server the devices use to reach the internet. Leave both fields empty when they need no proxy.";
            // 
            // lblProxyServer
            // 
            lblProxyServer.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblProxyServer.Location = new Point(29, 175);
            lblProxyServer.Name = "lblProxyServer";
            lblProxyServer.Size = new Size(200, 30);
            lblProxyServer.TabIndex = 2;
            lblProxyServer.Text = "Proxy server";
            // 
            // txtProxyServer
            // 
            txtProxyServer.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtProxyServer.Location = new Point(235, 172);
            txtProxyServer.Name = "txtProxyServer";
            txtProxyServer.Size = new Size(400, 30);
            txtProxyServer.TabIndex = 3;
            // 
            // lblProxyPort
            // 
            lblProxyPort.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblProxyPort.Location = new Point(29, 230);
            lblProxyPort.Name = "lblProxyPort";
            lblProxyPort.Size = new Size(200, 30);
            lblProxyPort.TabIndex = 4;
            lblProxyPort.Text = "Port";
            // 
            // txtProxyPort
            // 
            txtProxyPort.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            txtProxyPort.Location = new Point(235, 227);
            txtProxyPort.Name = "txtProxyPort";
            txtProxyPort.Size = new Size(120, 30);
            txtProxyPort.TabIndex = 5;
            // 
            // btnContinue
            // 
            btnContinue.BackColor = Color.FromArgb(0, 150, 214);
            btnContinue.Cursor = Cursors.Hand;
            btnContinue.FlatStyle = FlatStyle.Flat;
            btnContinue.Font = new Font("HP Simplified", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnContinue.ForeColor = Color.White;
            btnContinue.Location = new Point(746, 388);
            btnContinue.Name = "btnContinue";
            btnContinue.Size = new Size(225, 50);
            btnContinue.TabIndex = 6;
            btnContinue.Text = "Continue";
            btnContinue.UseVisualStyleBackColor = false;
            btnContinue.Click += btnContinue_Click;
            // 
            // frmNetworkConfig
            // 
            AutoScaleDimensions = new SizeF(7F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new Size(995, 460);
            Controls.Add(btnContinue);
            Controls.Add(txtProxyPort);
            Controls.Add(lblProxyPort);
            Controls.Add(txtProxyServer);
            Controls.Add(lblProxyServer);
            Controls.Add(lblInfo);
            Controls.Add(lblTitle);
            Font = new Font("HP Simplified", 9.749999F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(3, 4, 3, 4);
            Name = "frmNetworkConfig";
            Text = "Network Config";
            Load += frmNetworkConfig_Load;
            ResumeLayout(false);
        }
    }
}
