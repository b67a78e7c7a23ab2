/*
 * Runs the borderless main window that hosts every page as an MDI child. On load it reads the
 * current culture into Common, starts Localization, translates the title and breadcrumb labels,
 * and opens frmWelcome as the first child. Once the window is first shown it offers an update: it
 * downloads the setup file to a path the user picks and deletes the file if the signature check
 * fails. The home and information icons close or add child forms. Because there is no border,
 * dragging the title panel or title label moves the window.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO.Compression;
using System.Net;
using System.Windows.Forms;

namespace ElnoNia
{
    public class MDIMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Shared by the title panel and title label handlers: mouse down sets it, mouse up clears
        /// it, and only while it is set does mouse move reposition the window.
        /// </summary>
        private bool dragging = false;
        private System.ComponentModel.IContainer components;
        private Panel pnlMainTitle;
        private Label lblTitle;
        private Panel pnlBreadcrumbs;
        private PictureBox pbLogo;
        private PictureBox pbClose;
        private PictureBox pbHome;
        private PictureBox pbInformation;
        private Label lblBCAddDevices;
        private Label lblBCIdentifyDevices;
        private Label lblBCNetworkConfig;
        private Label lblBCDisclosures;
        private Label lblBCWelcome;
		public PictureBox pbBreadcrumbs;
        /// <summary>
        /// Cursor position at mouse down, in the pressed control's client coordinates; mouse move
        /// subtracts it so the grabbed point stays under the cursor.
        /// </summary>
        private Point startPoint = new Point(0, 0);

		public MDIMain()
        {
            InitializeComponent();

            // Runs in the constructor, before Load, so the table exists before any child form is
            // created here.
            Common.DefineDataTable();
            Icon = Properties.Resources.WelvaVel;
        }

		private void MDIMain_Load(object sender, EventArgs e)
        {
			// Subscribed during Load, so the update prompt appears only after the main window is
			// first displayed.
			Shown += MDIMain_Shown;

			// For example, an English (United States) culture gives lang "en" and country "US".
			Common.lang = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            Common.country = RegionInfo.CurrentRegion.Name.ToUpper();

            // Must run before any GetTranslationFromKey call, including the ones frmWelcome makes
            // in its own Load.
            Localization.Instance.Initialize(Common.lang, Common.country);

			this.Text = Localization.Instance.GetTranslationFromKey("App_Title");
			lblTitle.Text = Localization.Instance.GetTranslationFromKey("App_Title");
			lblBCWelcome.Text = Localization.Instance.GetTranslationFromKey("Nav_Welcome");
			lblBCDisclosures.Text = Localization.Instance.GetTranslationFromKey("Nav_Disclosure");
			lblBCNetworkConfig.Text = Localization.Instance.GetTranslationFromKey("Nav_Network");
			lblBCIdentifyDevices.Text = Localization.Instance.GetTranslationFromKey("Nav_Identify");
			lblBCAddDevices.Text = Localization.Instance.GetTranslationFromKey("Nav_Devices");

			//Initialize tool tip
			ToolTip homeTooltip = new ToolTip();
			ToolTip infoTooltip = new ToolTip();
			homeTooltip.SetToolTip(pbHome, Localization.Instance.GetTranslationFromKey("Txt_Home"));
			infoTooltip.SetToolTip(pbInformation, Localization.Instance.GetTranslationFromKey("Txt_About"));

			//First form to show
			frmWelcome fwelcome = new frmWelcome();

			// configure the first form
			fwelcome.FormBorderStyle = FormBorderStyle.None;
			fwelcome.MaximizeBox = false;
			fwelcome.MinimizeBox = false;
			fwelcome.StartPosition = FormStartPosition.CenterScreen;

			// frmWelcome_Load reads MdiParent.Controls to reach the breadcrumb controls, so the
			// parent must be set before Show.
			fwelcome.MdiParent = this;
			fwelcome.Show();
        }

		private void MDIMain_Shown(object sender, EventArgs e)
		{
			CheckUpdates();
		}

		/// <summary>
		/// Each step needs the user's consent: a Yes answer, then a chosen file path. The URL is
		/// fetched only after that, and an invalid URL ends the method with no message.
		/// </summary>
		private void CheckUpdates()
		{
			bool bUpdateAvailable = UpdateService.IsUpdateAvailable();

			if (bUpdateAvailable == true)
			{
				string sMsg = Localization.Instance.GetTranslationFromKey("Gbl_AppUpdate");
				DialogResult dialogResult = MessageBox.Show(sMsg, Localization.Instance.GetTranslationFromKey("App_Title"), MessageBoxButtons.YesNo);
				if (dialogResult == DialogResult.Yes)
				{
					string strUrl = "";
					string strPath = "";
					string strDownloadPath = KnownFolders.GetDownloadPath();

					using (SaveFileDialog SaveDialogWindow = new SaveFileDialog())
					{
						SaveDialogWindow.Filter = "Executables (*.exe)|*.exe";
						SaveDialogWindow.FilterIndex = 2;
						SaveDialogWindow.RestoreDirectory = true;
						SaveDialogWindow.InitialDirectory = strDownloadPath;
						SaveDialogWindow.FileName = "ElnoNia.Setup.exe"; // setup file

						if (SaveDialogWindow.ShowDialog() == DialogResult.OK)
						{
							strUrl = UpdateService.GetUpdateUrl();
							strPath = SaveDialogWindow.FileName;
							using (WebClient wc = new WebClient())
							{
								if (UpdateService.IsValidURL(strUrl))
								{
									try
									{
										// WebClient.DownloadFile is synchronous, so the window
										// stays unresponsive until the download finishes or fails.
										wc.DownloadFile(strUrl, strPath);
									}
									catch (Exception ex)
									{
										// A failed download (network, server or a path that cannot
										// be written) leaves no file behind and is told to the user.
										try { UpdateService.DeleteFile(strPath); } catch (Exception) { }
										MessageBox.Show(string.Format(Localization.Instance.GetTranslationFromKey("Gbl_AppUpdateFailed"), ex.Message), Localization.Instance.GetTranslationFromKey("App_Title"));
										return;
									}
									// The downloaded file is kept only when the signature check
									// returns true; on failure it is deleted without telling the
									// user.
									bool bCertValid = UpdateService.VerifyHPSignature(strPath);
									if (bCertValid == false) { UpdateService.DeleteFile(strPath); }
								}
							}
						}
					}
				}
			}
		}

		private void pnlMainClose_Click(object sender, EventArgs e)
        {
			string msg;

			msg = Localization.Instance.GetTranslationFromKey("Pg_Manual_ExitClick");

			DialogResult dialogResult = MessageBox.Show( msg, Localization.Instance.GetTranslationFromKey("App_Title"), MessageBoxButtons.YesNo);
			if (dialogResult == DialogResult.Yes)
			{
				// Close runs first so this form's closing path runs before Application.Exit stops
				// the message loop.
				this.Close();
				Application.Exit();
			}
		}

		/// <summary>
		/// Confirms first, then replaces all children with a fresh welcome page, whose Load
		/// disables the home icon again.
		/// </summary>
		private void pbHome_Click(object sender, EventArgs e)
		{
			string msg;

			msg = Localization.Instance.GetTranslationFromKey("Pg_Manual_HomeClick");
			DialogResult dialogResult = MessageBox.Show(msg, Localization.Instance.GetTranslationFromKey("App_Title"), MessageBoxButtons.YesNo);
			if (dialogResult == DialogResult.Yes)
			{
				pbInformation.Enabled = true;

				// MdiChildren returns an array, so closing forms inside the loop does not change
				// the collection being iterated.
				foreach (Form childform in this.MdiChildren)
				{
					childform.Close();
				}

				frmWelcome fwelcome = new frmWelcome();

				// configure the first form
				fwelcome.FormBorderStyle = FormBorderStyle.None;
				fwelcome.MaximizeBox = false;
				fwelcome.MinimizeBox = false;
				fwelcome.StartPosition = FormStartPosition.CenterScreen;

				fwelcome.MdiParent = this;
				fwelcome.Show();
			}
		}

		private void pbInformation_Click(object sender, EventArgs e)
		{
			// Records the page to return to from About; if no child is active, a new frmWelcome
			// that has not been shown is stored instead.
			if (ActiveMdiChild != null)
			{
				Common.LastChildform = ActiveMdiChild;
			}
			else
			{
				Common.LastChildform = new frmWelcome();
			}

			frmAbout frmAboutPage = new frmAbout();

			// configure the about form
			frmAboutPage.FormBorderStyle = FormBorderStyle.None;
			frmAboutPage.MaximizeBox = false;
			frmAboutPage.MinimizeBox = false;
			frmAboutPage.StartPosition = FormStartPosition.CenterScreen;

			frmAboutPage.MdiParent = this;
			frmAboutPage.Show();
		}

		#region Window Movement on dragging at top
		private void pnlMainTitle_MouseDown(object sender, MouseEventArgs e)
		{
			dragging = true;
			startPoint = new Point(e.X, e.Y);
		}
		private void pnlMainTitle_MouseUp(object sender, MouseEventArgs e)
		{
			dragging = false;
		}
		/// <summary>
		/// With a borderless form, PointToScreen(e.Location) minus startPoint equals the old
		/// Location plus the mouse movement. For example, pressing at (100,20) and moving to
		/// (110,25) shifts the window by (10,5).
		/// </summary>
		private void pnlMainTitle_MouseMove(object sender, MouseEventArgs e)
		{
			if (dragging)
			{
				Point p1 = PointToScreen(e.Location);
				Location = new Point(p1.X - this.startPoint.X, p1.Y - this.startPoint.Y);
			}
		}
		/// <summary>
		/// The label repeats the panel's drag logic, so a drag that starts on the title text also
		/// moves the window. Its coordinates are relative to the label, but subtracting the press
		/// offset cancels that out.
		/// </summary>
		private void lblTitle_MouseDown(object sender, MouseEventArgs e)
		{
			dragging = true;
			startPoint = new Point(e.X, e.Y);
		}
		private void lblTitle_MouseUp(object sender, MouseEventArgs e)
		{
			dragging = false;
		}
		private void lblTitle_MouseMove(object sender, MouseEventArgs e)
		{
			if (dragging)
			{
				Point p1 = PointToScreen(e.Location);
				Location = new Point(p1.X - this.startPoint.X, p1.Y - this.startPoint.Y);
			}
		}

		#endregion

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

        /// <summary>
        /// The 55-pixel title panel and the 80-pixel breadcrumb panel dock at the top of this
        /// 1000x600 MDI container. The handlers above are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MDIMain));
            pnlMainTitle = new Panel();
            pbClose = new PictureBox();
            pbLogo = new PictureBox();
            lblTitle = new Label();
            pnlBreadcrumbs = new Panel();
            lblBCAddDevices = new Label();
            lblBCIdentifyDevices = new Label();
            lblBCNetworkConfig = new Label();
            lblBCDisclosures = new Label();
            lblBCWelcome = new Label();
            pbBreadcrumbs = new PictureBox();
            pbHome = new PictureBox();
            pbInformation = new PictureBox();
            pnlMainTitle.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pbClose).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pbLogo).BeginInit();
            pnlBreadcrumbs.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pbBreadcrumbs).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pbHome).BeginInit();
            ((System.ComponentModel.ISupportInitialize)pbInformation).BeginInit();
            SuspendLayout();
            // 
            // pnlMainTitle
            // 
            pnlMainTitle.BackColor = Color.FromArgb(0, 150, 214);
            pnlMainTitle.Controls.Add(pbClose);
            pnlMainTitle.Controls.Add(pbLogo);
            pnlMainTitle.Controls.Add(lblTitle);
            pnlMainTitle.Dock = DockStyle.Top;
            pnlMainTitle.Location = new Point(0, 0);
            pnlMainTitle.Name = "pnlMainTitle";
            pnlMainTitle.Size = new Size(1000, 55);
            pnlMainTitle.TabIndex = 4;
            pnlMainTitle.MouseDown += pnlMainTitle_MouseDown;
            pnlMainTitle.MouseMove += pnlMainTitle_MouseMove;
            pnlMainTitle.MouseUp += pnlMainTitle_MouseUp;
            // 
            // pbClose
            // 
            pbClose.BackColor = Color.Transparent;
            pbClose.Cursor = Cursors.Hand;
            pbClose.Image = Properties.Resources.Close;
            pbClose.Location = new Point(951, 15);
            pbClose.Name = "pbClose";
            pbClose.Size = new Size(26, 26);
            pbClose.TabIndex = 2;
            pbClose.TabStop = false;
            pbClose.Click += pnlMainClose_Click;
            // 
            // pbLogo
            // 
            pbLogo.Image = Properties.Resources.Logo;
            pbLogo.InitialImage = null;
            pbLogo.Location = new Point(12, 9);
            pbLogo.Name = "pbLogo";
            pbLogo.Size = new Size(37, 37);
            pbLogo.SizeMode = PictureBoxSizeMode.StretchImage;
            pbLogo.TabIndex = 1;
            pbLogo.TabStop = false;
            // 
            // lblTitle
            // 
            lblTitle.AutoSize = true;
            lblTitle.Font = new Font("HP Simplified", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblTitle.ForeColor = SystemColors.Window;
            lblTitle.Location = new Point(55, 13);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(398, 28);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "System Health Apps Registration Utility";
            lblTitle.MouseDown += lblTitle_MouseDown;
            lblTitle.MouseMove += lblTitle_MouseMove;
            lblTitle.MouseUp += lblTitle_MouseUp;
            // 
            // pnlBreadcrumbs
            // 
            pnlBreadcrumbs.BackColor = Color.Transparent;
            pnlBreadcrumbs.BackgroundImage = Properties.Resources.Nav_Background;
            pnlBreadcrumbs.BackgroundImageLayout = ImageLayout.Stretch;
            pnlBreadcrumbs.Controls.Add(lblBCAddDevices);
            pnlBreadcrumbs.Controls.Add(lblBCIdentifyDevices);
            pnlBreadcrumbs.Controls.Add(lblBCNetworkConfig);
            pnlBreadcrumbs.Controls.Add(lblBCDisclosures);
            pnlBreadcrumbs.Controls.Add(lblBCWelcome);
            pnlBreadcrumbs.Controls.Add(pbBreadcrumbs);
            pnlBreadcrumbs.Controls.Add(pbHome);
            pnlBreadcrumbs.Controls.Add(pbInformation);
            pnlBreadcrumbs.Dock = DockStyle.Top;
            pnlBreadcrumbs.Location = new Point(0, 55);
            pnlBreadcrumbs.Name = "pnlBreadcrumbs";
            pnlBreadcrumbs.Size = new Size(1000, 80);
            pnlBreadcrumbs.TabIndex = 0;
            // 
            // lblBCAddDevices
            // 
            lblBCAddDevices.ForeColor = SystemColors.GrayText;
            lblBCAddDevices.Location = new Point(706, 56);
            lblBCAddDevices.Name = "lblBCAddDevices";
            lblBCAddDevices.Size = new Size(179, 16);
            lblBCAddDevices.TabIndex = 9;
            lblBCAddDevices.Text = "Add Devices";
            lblBCAddDevices.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblBCIdentifyDevices
            // 
            lblBCIdentifyDevices.ForeColor = SystemColors.GrayText;
            lblBCIdentifyDevices.Location = new Point(518, 56);
            lblBCIdentifyDevices.Name = "lblBCIdentifyDevices";
            lblBCIdentifyDevices.Size = new Size(188, 16);
            lblBCIdentifyDevices.TabIndex = 8;
            lblBCIdentifyDevices.Text = "Identify Devices";
            lblBCIdentifyDevices.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblBCNetworkConfig
            // 
            lblBCNetworkConfig.ForeColor = SystemColors.GrayText;
            lblBCNetworkConfig.Location = new Point(335, 56);
            lblBCNetworkConfig.Name = "lblBCNetworkConfig";
            lblBCNetworkConfig.Size = new Size(179, 16);
            lblBCNetworkConfig.TabIndex = 7;
            lblBCNetworkConfig.Text = "Network Config";
            lblBCNetworkConfig.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblBCDisclosures
            // 
            lblBCDisclosures.ForeColor = SystemColors.GrayText;
            lblBCDisclosures.Location = new Point(148, 56);
            lblBCDisclosures.Name = "lblBCDisclosures";
            lblBCDisclosures.Size = new Size(181, 16);
            lblBCDisclosures.TabIndex = 6;
            lblBCDisclosures.Text = "Disclosures";
            lblBCDisclosures.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblBCWelcome
            // 
            lblBCWelcome.ForeColor = SystemColors.GrayText;
            lblBCWelcome.Location = new Point(3, 56);
            lblBCWelcome.Name = "lblBCWelcome";
            lblBCWelcome.Size = new Size(110, 16);
            lblBCWelcome.TabIndex = 5;
            lblBCWelcome.Text = "Welcome";
            lblBCWelcome.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // pbBreadcrumbs
            // 
            pbBreadcrumbs.BackColor = Color.Transparent;
            pbBreadcrumbs.Image = Properties.Resources.BC1_Welcome;
            pbBreadcrumbs.InitialImage = null;
            pbBreadcrumbs.Location = new Point(30, 16);
            pbBreadcrumbs.Name = "pbBreadcrumbs";
            pbBreadcrumbs.Size = new Size(797, 37);
            pbBreadcrumbs.SizeMode = PictureBoxSizeMode.Zoom;
            pbBreadcrumbs.TabIndex = 4;
            pbBreadcrumbs.TabStop = false;
            // 
            // pbHome
            // 
            pbHome.BackColor = Color.Transparent;
            pbHome.Cursor = Cursors.Hand;
            pbHome.Image = (Image)resources.GetObject("pbHome.Image");
            pbHome.InitialImage = null;
            pbHome.Location = new Point(889, 16);
            pbHome.Name = "pbHome";
            pbHome.Size = new Size(37, 37);
            pbHome.SizeMode = PictureBoxSizeMode.StretchImage;
            pbHome.TabIndex = 3;
            pbHome.TabStop = false;
            pbHome.Click += pbHome_Click;
            // 
            // pbInformation
            // 
            pbInformation.BackColor = Color.Transparent;
            pbInformation.Cursor = Cursors.Hand;
            pbInformation.Image = Properties.Resources.Information;
            pbInformation.InitialImage = null;
            pbInformation.Location = new Point(944, 16);
            pbInformation.Name = "pbInformation";
            pbInformation.Size = new Size(37, 37);
            pbInformation.SizeMode = PictureBoxSizeMode.StretchImage;
            pbInformation.TabIndex = 2;
            pbInformation.TabStop = false;
            pbInformation.Click += pbInformation_Click;
            // 
            // MDIMain
            // 
            AutoScaleDimensions = new SizeF(7F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            ClientSize = new Size(1000, 600);
            Controls.Add(pnlBreadcrumbs);
            Controls.Add(pnlMainTitle);
            Font = new Font("HP Simplified", 9.749999F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.None;
            IsMdiContainer = true;
            Margin = new Padding(3, 4, 3, 4);
            Name = "MDIMain";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "System Health Apps Registration Utility";
            Load += MDIMain_Load;
            pnlMainTitle.ResumeLayout(false);
            pnlMainTitle.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pbClose).EndInit();
            ((System.ComponentModel.ISupportInitialize)pbLogo).EndInit();
            pnlBreadcrumbs.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)pbBreadcrumbs).EndInit();
            ((System.ComponentModel.ISupportInitialize)pbHome).EndInit();
            ((System.ComponentModel.ISupportInitialize)pbInformation).EndInit();
            ResumeLayout(false);
        }
	}
}
