#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace ElnoNia
{
    /// <summary>
    /// About page, shown as an MDI child over the page that was active; Back closes it and shows
    /// Common.LastChildform again. The About icon stays off while this page is open.
    /// </summary>
    public class frmAbout : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Label lblTitle;
        private Label lblVersion;
        private Button btnBack;

        public frmAbout()
        {
            InitializeComponent();
        }

        private void frmAbout_Load(object sender, EventArgs e)
        {
            // The About icon is off while this page shows, and on again when it closes or on Home.
            MdiParent.Controls["pnlBreadcrumbs"].Controls["pbInformation"].Enabled = false;

            lblTitle.Text = Localization.Instance.GetTranslationFromKey("App_Title");
            lblVersion.Text = string.Format(Localization.Instance.GetTranslationFromKey("Pg_About_Version"), Application.ProductVersion);
            btnBack.Text = Localization.Instance.GetTranslationFromKey("Button_Back");
        }

        private void btnBack_Click(object sender, EventArgs e)
        {
            Form lastForm = Common.LastChildform;
            MdiParent.Controls["pnlBreadcrumbs"].Controls["pbInformation"].Enabled = true;

            // pbInformation_Click makes a new welcome page when no page was active; it gets the
            // frame as parent and the page configuration here.
            if (lastForm.MdiParent == null)
            {
                lastForm.FormBorderStyle = FormBorderStyle.None;
                lastForm.MaximizeBox = false;
                lastForm.MinimizeBox = false;
                lastForm.StartPosition = FormStartPosition.CenterScreen;
                lastForm.MdiParent = MdiParent;
            }
            lastForm.Show();
            lastForm.Activate();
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
            lblVersion = new Label();
            btnBack = new Button();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Font = new Font("HP Simplified", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblTitle.Location = new Point(24, 31);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(947, 28);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "System Health Apps Registration Utility";
            // 
            // lblVersion
            // 
            lblVersion.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblVersion.Location = new Point(29, 78);
            lblVersion.Name = "lblVersion";
            lblVersion.Size = new Size(935, 30);
            lblVersion.TabIndex = 1;
            lblVersion.Text = "Version";
            // 
            // btnBack
            // 
            btnBack.BackColor = Color.FromArgb(0, 150, 214);
            btnBack.Cursor = Cursors.Hand;
            btnBack.FlatStyle = FlatStyle.Flat;
            btnBack.Font = new Font("HP Simplified", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnBack.ForeColor = Color.White;
            btnBack.Image = Properties.Resources.Back;
            btnBack.ImageAlign = ContentAlignment.MiddleLeft;
            btnBack.Location = new Point(746, 388);
            btnBack.Name = "btnBack";
            btnBack.Size = new Size(225, 50);
            btnBack.TabIndex = 2;
            btnBack.Text = "Back";
            btnBack.UseVisualStyleBackColor = false;
            btnBack.Click += btnBack_Click;
            // 
            // frmAbout
            // 
            AutoScaleDimensions = new SizeF(7F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new Size(995, 460);
            Controls.Add(btnBack);
            Controls.Add(lblVersion);
            Controls.Add(lblTitle);
            Font = new Font("HP Simplified", 9.749999F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(3, 4, 3, 4);
            Name = "frmAbout";
            Text = "About";
            Load += frmAbout_Load;
            ResumeLayout(false);
        }
    }
}
