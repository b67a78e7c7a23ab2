#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace ElnoNia
{
    /// <summary>
    /// Disclosures page of the wizard, shown as an MDI child: the Terms of Use and Privacy
    /// consents, kept in Common. Continue goes on to Network Config only when both are given.
    /// </summary>
    public class frmDisclosures : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Label lblTitle;
        private Label lblInfo;
        private CheckBox chkTermsOfUse;
        private CheckBox chkPrivacy;
        private Button btnContinue;

        public frmDisclosures()
        {
            InitializeComponent();
        }

        private void frmDisclosures_Load(object sender, EventArgs e)
        {
            Form getParent = MdiParent;
            ((PictureBox)getParent.Controls["pnlBreadcrumbs"].Controls["pbBreadcrumbs"]).Image = Properties.Resources.BC2_Disclosures;
            // Home is enabled from here on, since the welcome page lies behind.
            PictureBox homeIcon = (PictureBox)getParent.Controls["pnlBreadcrumbs"].Controls["pbHome"];
            homeIcon.Image = Properties.Resources.Home_Blue;
            homeIcon.Enabled = true;

            lblTitle.Text = Localization.Instance.GetTranslationFromKey("Pg_Disclosures_Title");
            lblInfo.Text = Localization.Instance.GetTranslationFromKey("Pg_Disclosures_Info");
            chkTermsOfUse.Text = Localization.Instance.GetTranslationFromKey("Pg_Disclosures_TermsOfUse");
            chkPrivacy.Text = Localization.Instance.GetTranslationFromKey("Pg_Disclosures_Privacy");
            btnContinue.Text = Localization.Instance.GetTranslationFromKey("Button_Continue");
        }

        private void chkConsent_CheckedChanged(object sender, EventArgs e)
        {
            Common.bTermsOfUse = chkTermsOfUse.Checked;
            Common.bPrivacy = chkPrivacy.Checked;
            btnContinue.Enabled = Common.bTermsOfUse && Common.bPrivacy;
        }

        private void btnContinue_Click(object sender, EventArgs e)
        {
            frmNetworkConfig frmNetworkConfigPage = new frmNetworkConfig();

            frmNetworkConfigPage.FormBorderStyle = FormBorderStyle.None;
            frmNetworkConfigPage.MaximizeBox = false;
            frmNetworkConfigPage.MinimizeBox = false;
            frmNetworkConfigPage.StartPosition = FormStartPosition.CenterScreen;

            frmNetworkConfigPage.MdiParent = MdiParent;
            frmNetworkConfigPage.Show();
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
            chkTermsOfUse = new CheckBox();
            chkPrivacy = new CheckBox();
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
            lblTitle.Text = "Disclosures";
            // 
            // lblInfo
            // 
            lblInfo.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblInfo.Location = new Point(29, 78);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(935, 80);
            lblInfo.TabIndex = 1;
            lblInfo.Text = "To register the devices, accept the Terms of Use and the Privacy Statement.";
            // 
            // chkTermsOfUse
            // 
            chkTermsOfUse.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            chkTermsOfUse.Location = new Point(33, 170);
            chkTermsOfUse.Name = "chkTermsOfUse";
            chkTermsOfUse.Size = new Size(931, 40);
            chkTermsOfUse.TabIndex = 2;
            chkTermsOfUse.Text = "I accept the Terms of Use";
            chkTermsOfUse.CheckedChanged += chkConsent_CheckedChanged;
            // 
            // chkPrivacy
            // 
            chkPrivacy.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            chkPrivacy.Location = new Point(33, 230);
            chkPrivacy.Name = "chkPrivacy";
            chkPrivacy.Size = new Size(931, 40);
            chkPrivacy.TabIndex = 3;
            chkPrivacy.Text = "I accept the Privacy Statement";
            chkPrivacy.CheckedChanged += chkConsent_CheckedChanged;
            // 
            // btnContinue
            // 
            btnContinue.BackColor = Color.FromArgb(0, 150, 214);
            btnContinue.Cursor = Cursors.Hand;
            btnContinue.Enabled = false;
            btnContinue.FlatStyle = FlatStyle.Flat;
            btnContinue.Font = new Font("HP Simplified", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnContinue.ForeColor = Color.White;
            btnContinue.Location = new Point(746, 388);
            btnContinue.Name = "btnContinue";
            btnContinue.Size = new Size(225, 50);
            btnContinue.TabIndex = 4;
            btnContinue.Text = "Continue";
            btnContinue.UseVisualStyleBackColor = false;
            btnContinue.Click += btnContinue_Click;
            // 
            // frmDisclosures
            // 
            AutoScaleDimensions = new SizeF(7F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new Size(995, 460);
            Controls.Add(btnContinue);
            Controls.Add(chkPrivacy);
            Controls.Add(chkTermsOfUse);
            Controls.Add(lblInfo);
            Controls.Add(lblTitle);
            Font = new Font("HP Simplified", 9.749999F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(3, 4, 3, 4);
            Name = "frmDisclosures";
            Text = "Disclosures";
            Load += frmDisclosures_Load;
            ResumeLayout(false);
        }
    }
}
