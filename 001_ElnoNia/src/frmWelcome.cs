/*
 * Shows the first page of the flow as an MDI child. On load it clears the shared settings in
 * Common, then sets the parent's breadcrumb image to the welcome step and greys out and disables
 * the home icon. It also fills every label from Localization. Continue opens frmDisclosures under
 * the same parent and closes this page. The form must have an MdiParent before it loads, because
 * Load reaches into the parent's controls.
 */
#region Using Directives

using System;
using System.Drawing;
using System.IO.Compression;
using System.Windows.Forms;

#endregion

namespace ElnoNia
{
    public class frmWelcome : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Label lblTitle;
        private Label lblToEnable;
        private PictureBox pbScan;
        private PictureBox pbUpload;
        private PictureBox pbManual;
        private Label lblScan;
        private Label lblManual;
        private Label lblUpload;
        private Label lblNote;
        private Button btnContinue;

        public frmWelcome()
        {
            InitializeComponent();           
        }        

        /// <summary>
        /// Runs on every load, so returning Home clears the printer table, both consent flags, the
        /// proxy settings and the stored password.
        /// </summary>
        private void ResetConfig()
        {
            Common.dtGBLPrinterInput.Clear();
            Common.bPrivacy = false;
            Common.bTermsOfUse = false;
			Common.GBLProxyServer = "";
			Common.GBLProxyPort = "";
			Common.GBLEwsPassword = null;
		}
        private void frmWelcome_Load(object sender, System.EventArgs e)
        {
            ResetConfig();
			// Get the window controls
			Form getParent = MdiParent;
            ((PictureBox)getParent.Controls["pnlBreadcrumbs"].Controls["pbBreadcrumbs"]).Image = Properties.Resources.BC1_Welcome;
			PictureBox homeIcon = (PictureBox)getParent.Controls["pnlBreadcrumbs"].Controls["pbHome"];
			homeIcon.Image = Properties.Resources.Home_Gray;
			// The home icon is disabled while this page is showing, since Home would only reopen
			// this same page.
			homeIcon.Enabled = false;

			//localization header information
			lblTitle.Text = Localization.Instance.GetTranslationFromKey("Pg_Welcome_Title");
            lblToEnable.Text = Localization.Instance.GetTranslationFromKey("Pg_Welcome_ToEnable");
            lblScan.Text = Localization.Instance.GetTranslationFromKey("Pg_Welcome_Scan");
            lblUpload.Text = Localization.Instance.GetTranslationFromKey("Pg_Welcome_Upload");
            lblManual.Text = Localization.Instance.GetTranslationFromKey("Pg_Welcome_Manual");
            lblNote.Text = Localization.Instance.GetTranslationFromKey("Pg_Welcome_Note");

            btnContinue.Text = Localization.Instance.GetTranslationFromKey("Button_Continue");
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
            frmDisclosures   frmDisclosuresPage  = new frmDisclosures();

            frmDisclosuresPage.FormBorderStyle = FormBorderStyle.None;
            frmDisclosuresPage.MaximizeBox = false;
            frmDisclosuresPage.MinimizeBox = false;
            frmDisclosuresPage.StartPosition = FormStartPosition.CenterScreen;

            // The next page takes this form's parent and is shown before this form closes, while
            // MdiParent is still set.
            frmDisclosuresPage.MdiParent = MdiParent;
            frmDisclosuresPage.Show();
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
            lblToEnable = new Label();
            pbScan = new PictureBox();
            pbUpload = new PictureBox();
            pbManual = new PictureBox();
            lblScan = new Label();
            lblManual = new Label();
            lblUpload = new Label();
            lblNote = new Label();
            btnContinue = new Button();
            ((System.ComponentModel.ISupportInitialize)pbScan).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pbUpload).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pbManual).BeginInit();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Font = new Font("HP Simplified", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblTitle.Location = new Point(24, 31);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(947, 28);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Welcome to the Contoso System Health Apps Registration Utility.";
            // 
            // lblToEnable
            // 
            lblToEnable.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblToEnable.Location = new Point(29, 78);
            lblToEnable.Name = "lblToEnable";
            lblToEnable.Size = new Size(935, 54);
            lblToEnable.TabIndex = 1;
            lblToEnable.Text = "To enable one ore more Contoso printers or MFPs for Contoso System Health Apps such as Device Health you can choose to:";
            // 
            // pbScan
            // 
            pbScan.Cursor = System.Windows.Forms.Cursors.Default;
            pbScan.Image = Properties.Resources.Scan;
            pbScan.Location = new Point(33, 135);
            pbScan.Name = "pbScan";
            pbScan.Size = new Size(60, 60);
            pbScan.SizeMode = PictureBoxSizeMode.Zoom;
            pbScan.TabIndex = 2;
            pbScan.TabStop = false;
            // 
            // pbUpload
            // 
            pbUpload.Cursor = System.Windows.Forms.Cursors.Default;
            pbUpload.Image = Properties.Resources.Upload;
            pbUpload.Location = new Point(518, 135);
            pbUpload.Name = "pbUpload";
            pbUpload.Size = new Size(60, 60);
            pbUpload.SizeMode = PictureBoxSizeMode.Zoom;
            pbUpload.TabIndex = 3;
            pbUpload.TabStop = false;
            // 
            // pbManual
            // 
            pbManual.Cursor = System.Windows.Forms.Cursors.Default;
            pbManual.Image = Properties.Resources.Manual;
            pbManual.Location = new Point(33, 224);
            pbManual.Name = "pbManual";
            pbManual.Size = new Size(60, 60);
            pbManual.SizeMode = PictureBoxSizeMode.Zoom;
            pbManual.TabIndex = 4;
            pbManual.TabStop = false;
            // 
            // lblScan
            // 
            lblScan.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblScan.Location = new Point(99, 135);
            lblScan.Name = "lblScan";
            lblScan.Size = new Size(380, 60);
            lblScan.TabIndex = 5;
            lblScan.Text = "Scan the subnet for eligible printers/MFP";
            lblScan.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblManual
            // 
            lblManual.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblManual.Location = new Point(99, 224);
            lblManual.Name = "lblManual";
            lblManual.Size = new Size(380, 60);
            lblManual.TabIndex = 6;
            lblManual.Text = "Enter Contoso device info manually";
            lblManual.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblUpload
            // 
            lblUpload.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblUpload.Location = new Point(584, 135);
            lblUpload.Name = "lblUpload";
            lblUpload.Size = new Size(380, 60);
            lblUpload.TabIndex = 7;
            lblUpload.Text = "Upload a CSV file of devices";
            lblUpload.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblNote
            // 
            lblNote.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblNote.Location = new Point(29, 315);
            lblNote.Name = "lblNote";
            lblNote.Size = new Size(942, 55);
            lblNote.TabIndex = 8;
            lblNote.Text = "Note: This process will check for internet connectivity for only those Contoso printers and MFPs compatible with Contoso System Health Apps";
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
            btnContinue.TabIndex = 9;
            btnContinue.Text = "Continue";
            btnContinue.UseVisualStyleBackColor = false;
            btnContinue.Click += btnContinue_Click;
            // 
            // frmWelcome
            // 
            AutoScaleDimensions = new SizeF(7F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new Size(995, 460);
            Controls.Add(btnContinue);
            Controls.Add(lblNote);
            Controls.Add(lblUpload);
            Controls.Add(lblManual);
            Controls.Add(lblScan);
            Controls.Add(pbManual);
            Controls.Add(pbUpload);
            Controls.Add(pbScan);
            Controls.Add(lblToEnable);
            Controls.Add(lblTitle);
            Font = new Font("HP Simplified", 9.749999F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(3, 4, 3, 4);
            Name = "frmWelcome";
            Text = "Welcome";
            Load += frmWelcome_Load;
            ((System.ComponentModel.ISupportInitialize)pbScan).EndInit();
            ((System.ComponentModel.ISupportInitialize)pbUpload).EndInit();
            ((System.ComponentModel.ISupportInitialize)pbManual).EndInit();
            ResumeLayout(false);
        }
    }
}
