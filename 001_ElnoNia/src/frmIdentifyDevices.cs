#region Using Directives

using System;
using System.Data;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using ElnoNia.DeviceDiscovery;

#endregion

namespace ElnoNia
{
    /// <summary>
    /// Identify Devices page of the wizard, shown as an MDI child: the device grid, bound to
    /// Common.dtGBLPrinterInput and set up by Common.DataGridResize, filled by a subnet scan, a CSV
    /// file or by hand; Check tries each selected device's EWS password.
    /// </summary>
    public class frmIdentifyDevices : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Label lblTitle;
        private Button btnScan;
        private Button btnTemplate;
        private Button btnUpload;
        private Label lblStatus;
        private Label lblIP;
        private TextBox txtIP;
        private Label lblHost;
        private TextBox txtHost;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnAdd;
        private DataGridView grdDevices;
        private DataGridViewButtonColumn colEdit;
        private DataGridViewCheckBoxColumn colSelect;
        private DataGridViewTextBoxColumn colPrinterIP;
        private DataGridViewTextBoxColumn colHostName;
        private DataGridViewTextBoxColumn colEWSPwd;
        private DataGridViewTextBoxColumn colModel;
        private DataGridViewTextBoxColumn colStatus;
        private DataGridViewTextBoxColumn colReason;
        private DataGridViewTextBoxColumn colDeviceId;
        private CheckBox chkNoEWSPwd;
        private Label lblAllPassword;
        private TextBox txtAllPassword;
        private Button btnCheck;
        private Button btnContinue;
        private CancellationTokenSource scanCancellation = new CancellationTokenSource();
        private DataRow editedRow;

        public frmIdentifyDevices()
        {
            InitializeComponent();
        }

        private void frmIdentifyDevices_Load(object sender, EventArgs e)
        {
            Form getParent = MdiParent;
            ((PictureBox)getParent.Controls["pnlBreadcrumbs"].Controls["pbBreadcrumbs"]).Image = Properties.Resources.BC4_Identify;
            PictureBox homeIcon = (PictureBox)getParent.Controls["pnlBreadcrumbs"].Controls["pbHome"];
            homeIcon.Image = Properties.Resources.Home_Blue;
            homeIcon.Enabled = true;

            lblTitle.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_Title");
            btnScan.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_Scan");
            btnTemplate.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_SaveTemplate");
            btnUpload.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_Upload");
            lblIP.Text = Localization.Instance.GetTranslationFromKey("Pg_Manual_IP");
            lblHost.Text = Localization.Instance.GetTranslationFromKey("Pg_Manual_Host");
            lblPassword.Text = Localization.Instance.GetTranslationFromKey("Pg_Manual_Password");
            btnAdd.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_Add");
            chkNoEWSPwd.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_NoPassword");
            lblAllPassword.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_AllPassword");
            btnCheck.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_Check");
            btnContinue.Text = Localization.Instance.GetTranslationFromKey("Button_Continue");

            chkNoEWSPwd.Checked = Common.bNoEWSPwd;
            Common.DataGridResize(ref grdDevices);
            grdDevices.DataSource = Common.dtGBLPrinterInput;
        }

        #region Scan

        /// <summary>
        /// The search blocks its caller for up to its timeout, so it runs on a pool thread with the
        /// grid unbound, and the grid shows the rows it added once it ends.
        /// </summary>
        private void btnScan_Click(object sender, EventArgs e)
        {
            SetBusy(true);
            grdDevices.DataSource = null;
            lblStatus.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_Scanning");
            CancellationToken token = scanCancellation.Token;
            Task.Run(() => new DeviceDetection().StartDeviceDetection(token)).ContinueWith(t =>
            {
                if (!IsDisposed)
                {
                    BeginInvoke((Action)(() =>
                    {
                        grdDevices.DataSource = Common.dtGBLPrinterInput;
                        lblStatus.Text = "";
                        SetBusy(false);
                    }));
                }
            });
        }

        private void SetBusy(bool busy)
        {
            btnScan.Enabled = btnTemplate.Enabled = btnUpload.Enabled = btnAdd.Enabled = btnCheck.Enabled = btnContinue.Enabled = !busy;
        }

        private void frmIdentifyDevices_FormClosing(object sender, FormClosingEventArgs e)
        {
            scanCancellation.Cancel();
        }

        #endregion

        #region CSV

        /// <summary>
        /// Saves the device list template in the Downloads folder.
        /// </summary>
        private void btnTemplate_Click(object sender, EventArgs e)
        {
            string templatePath = Path.Combine(KnownFolders.GetDownloadPath(), Common.UploadFileName);
            Directory.CreateDirectory(KnownFolders.GetDownloadPath());
            File.WriteAllText(templatePath, Properties.Resources.DeviceList_Template + Environment.NewLine);
            MessageBox.Show(string.Format(Localization.Instance.GetTranslationFromKey("Pg_Identify_TemplateSaved"), templatePath),
                Localization.Instance.GetTranslationFromKey("App_Title"), MessageBoxButtons.OK);
        }

        /// <summary>
        /// Adds the rows of a CSV file laid out as the template; a file that is empty, lacks a
        /// column of the template or has a short line is refused and adds nothing.
        /// </summary>
        private void btnUpload_Click(object sender, EventArgs e)
        {
            OpenFileDialog openDialogWindow = new OpenFileDialog();
            openDialogWindow.Filter = "CSV (*.csv)|*.csv";
            openDialogWindow.InitialDirectory = KnownFolders.GetDownloadPath();
            if (openDialogWindow.ShowDialog() != DialogResult.OK)
            {
                return;
            }
            DataTable devices;
            try
            {
                devices = Common.GetCSVData(openDialogWindow.FileName);
                foreach (string column in Properties.Resources.DeviceList_Template.Split(','))
                {
                    if (!devices.Columns.Contains(column))
                    {
                        throw new InvalidDataException(column);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format(Localization.Instance.GetTranslationFromKey("Pg_Identify_BadCsv"), ex.Message),
                    Localization.Instance.GetTranslationFromKey("App_Title"), MessageBoxButtons.OK);
                return;
            }
            foreach (DataRow device in devices.Rows)
            {
                AddDevice(device["PrinterIP"].ToString(), device["HostName"].ToString(), device["EWSPwd"].ToString());
            }
        }

        #endregion

        #region Manual entry

        /// <summary>
        /// Adds the typed device, or saves the row being edited; the IP address is required.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (txtIP.Text.Trim() == "")
            {
                MessageBox.Show(Localization.Instance.GetTranslationFromKey("Pg_Identify_NoIP"), Localization.Instance.GetTranslationFromKey("App_Title"), MessageBoxButtons.OK);
                return;
            }
            if (editedRow != null)
            {
                editedRow["PrinterIP"] = txtIP.Text.Trim();
                editedRow["HostName"] = txtHost.Text.Trim();
                editedRow["EWSPwd"] = new NetworkCredential("", txtPassword.Text).SecurePassword;
                editedRow["Status"] = "";
                editedRow["Reason"] = "";
                editedRow = null;
                btnAdd.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_Add");
            }
            else
            {
                AddDevice(txtIP.Text.Trim(), txtHost.Text.Trim(), txtPassword.Text);
            }
            txtIP.Text = txtHost.Text = txtPassword.Text = "";
        }

        /// <summary>
        /// The edit column puts the row in the entry fields; Add then saves it.
        /// </summary>
        private void grdDevices_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex == colEdit.Index)
            {
                editedRow = ((DataRowView)grdDevices.Rows[e.RowIndex].DataBoundItem).Row;
                txtIP.Text = editedRow["PrinterIP"].ToString();
                txtHost.Text = editedRow["HostName"].ToString();
                txtPassword.Text = new NetworkCredential("", editedRow["EWSPwd"] as SecureString).Password;
                btnAdd.Text = Localization.Instance.GetTranslationFromKey("Pg_Identify_Update");
            }
        }

        private static void AddDevice(string printerIP, string hostName, string ewsPassword)
        {
            DataRow dr = Common.dtGBLPrinterInput.NewRow();
            dr["Select"] = true;
            dr["PrinterIP"] = printerIP;
            dr["HostName"] = hostName;
            dr["EWSPwd"] = new NetworkCredential("", ewsPassword).SecurePassword;
            dr["Model"] = "";
            dr["Status"] = "";
            dr["Reason"] = "";
            Common.dtGBLPrinterInput.Rows.Add(dr);
        }

        /// <summary>
        /// Shows a stored password as a mask, never as text.
        /// </summary>
        private void grdDevices_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex == colEWSPwd.Index && e.Value is SecureString)
            {
                e.Value = new string('*', ((SecureString)e.Value).Length);
                e.FormattingApplied = true;
            }
        }

        #endregion

        #region Password check

        private void chkNoEWSPwd_CheckedChanged(object sender, EventArgs e)
        {
            Common.bNoEWSPwd = chkNoEWSPwd.Checked;
            txtAllPassword.Enabled = !chkNoEWSPwd.Checked;
        }

        private void txtAllPassword_TextChanged(object sender, EventArgs e)
        {
            Common.GBLEwsPassword = txtAllPassword.Text == "" ? null : new NetworkCredential("", txtAllPassword.Text).SecurePassword;
        }

        /// <summary>
        /// The password a device's requests carry: none when the devices have none, else the row's
        /// own, else the one for all devices.
        /// </summary>
        internal static string GetEwsPassword(DataRow device)
        {
            SecureString password = device["EWSPwd"] as SecureString;
            if (Common.bNoEWSPwd)
            {
                return "";
            }
            return new NetworkCredential("", password != null && password.Length > 0 ? password : Common.GBLEwsPassword).Password ?? "";
        }

        /// <summary>
        /// Signs the device requests in with the EWS administrator and the password.
        /// </summary>
        internal static void UseEwsPassword(string password)
        {
            DeviceProxy.m_SnmpOverHttpClient.DefaultRequestHeaders.Authorization =
                new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:" + password)));
        }

        /// <summary>
        /// Tries each selected device's password and writes the outcome in Status and Reason.
        /// </summary>
        private async void btnCheck_Click(object sender, EventArgs e)
        {
            SetBusy(true);
            foreach (DataRow device in Common.dtGBLPrinterInput.Rows)
            {
                if (device["Select"] is bool && (bool)device["Select"])
                {
                    UseEwsPassword(GetEwsPassword(device));
                    string result = await DeviceProxy.IsDevicePwdValid(device["PrinterIP"].ToString());
                    device["Status"] = result == "Valid" ? "Valid" : "Failed";
                    device["Reason"] = result == "Valid" ? "" : result;
                }
            }
            SetBusy(false);
        }

        #endregion

        private void btnContinue_Click(object sender, EventArgs e)
        {
            frmAddDevices frmAddDevicesPage = new frmAddDevices();

            frmAddDevicesPage.FormBorderStyle = FormBorderStyle.None;
            frmAddDevicesPage.MaximizeBox = false;
            frmAddDevicesPage.MinimizeBox = false;
            frmAddDevicesPage.StartPosition = FormStartPosition.CenterScreen;

            frmAddDevicesPage.MdiParent = MdiParent;
            frmAddDevicesPage.Show();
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
            btnScan = new Button();
            btnTemplate = new Button();
            btnUpload = new Button();
            lblStatus = new Label();
            lblIP = new Label();
            txtIP = new TextBox();
            lblHost = new Label();
            txtHost = new TextBox();
            lblPassword = new Label();
            txtPassword = new TextBox();
            btnAdd = new Button();
            grdDevices = new DataGridView();
            colEdit = new DataGridViewButtonColumn();
            colSelect = new DataGridViewCheckBoxColumn();
            colPrinterIP = new DataGridViewTextBoxColumn();
            colHostName = new DataGridViewTextBoxColumn();
            colEWSPwd = new DataGridViewTextBoxColumn();
            colModel = new DataGridViewTextBoxColumn();
            colStatus = new DataGridViewTextBoxColumn();
            colReason = new DataGridViewTextBoxColumn();
            colDeviceId = new DataGridViewTextBoxColumn();
            chkNoEWSPwd = new CheckBox();
            lblAllPassword = new Label();
            txtAllPassword = new TextBox();
            btnCheck = new Button();
            btnContinue = new Button();
            ((System.ComponentModel.ISupportInitialize)grdDevices).BeginInit();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Font = new Font("HP Simplified", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblTitle.Location = new Point(24, 14);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(947, 28);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Identify Devices";
            // 
            // btnScan
            // 
            btnScan.BackColor = Color.FromArgb(0, 150, 214);
            btnScan.Cursor = Cursors.Hand;
            btnScan.FlatStyle = FlatStyle.Flat;
            btnScan.Font = new Font("HP Simplified", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnScan.ForeColor = Color.White;
            btnScan.Location = new Point(29, 52);
            btnScan.Name = "btnScan";
            btnScan.Size = new Size(180, 32);
            btnScan.TabIndex = 1;
            btnScan.Text = "Scan subnet";
            btnScan.UseVisualStyleBackColor = false;
            btnScan.Click += btnScan_Click;
            // 
            // btnTemplate
            // 
            btnTemplate.BackColor = Color.FromArgb(0, 150, 214);
            btnTemplate.Cursor = Cursors.Hand;
            btnTemplate.FlatStyle = FlatStyle.Flat;
            btnTemplate.Font = new Font("HP Simplified", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnTemplate.ForeColor = Color.White;
            btnTemplate.Location = new Point(219, 52);
            btnTemplate.Name = "btnTemplate";
            btnTemplate.Size = new Size(180, 32);
            btnTemplate.TabIndex = 2;
            btnTemplate.Text = "Save CSV template";
            btnTemplate.UseVisualStyleBackColor = false;
            btnTemplate.Click += btnTemplate_Click;
            // 
            // btnUpload
            // 
            btnUpload.BackColor = Color.FromArgb(0, 150, 214);
            btnUpload.Cursor = Cursors.Hand;
            btnUpload.FlatStyle = FlatStyle.Flat;
            btnUpload.Font = new Font("HP Simplified", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnUpload.ForeColor = Color.White;
            btnUpload.Location = new Point(409, 52);
            btnUpload.Name = "btnUpload";
            btnUpload.Size = new Size(180, 32);
            btnUpload.TabIndex = 3;
            btnUpload.Text = "Upload CSV";
            btnUpload.UseVisualStyleBackColor = false;
            btnUpload.Click += btnUpload_Click;
            // 
            // lblStatus
            // 
            lblStatus.Location = new Point(599, 58);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(372, 20);
            lblStatus.TabIndex = 4;
            lblStatus.Text = "";
            // 
            // lblIP
            // 
            lblIP.Location = new Point(29, 96);
            lblIP.Name = "lblIP";
            lblIP.Size = new Size(90, 20);
            lblIP.TabIndex = 5;
            lblIP.Text = "IP Address";
            // 
            // txtIP
            // 
            txtIP.Location = new Point(119, 93);
            txtIP.Name = "txtIP";
            txtIP.Size = new Size(150, 23);
            txtIP.TabIndex = 6;
            // 
            // lblHost
            // 
            lblHost.Location = new Point(279, 96);
            lblHost.Name = "lblHost";
            lblHost.Size = new Size(90, 20);
            lblHost.TabIndex = 7;
            lblHost.Text = "Host Name";
            // 
            // txtHost
            // 
            txtHost.Location = new Point(369, 93);
            txtHost.Name = "txtHost";
            txtHost.Size = new Size(150, 23);
            txtHost.TabIndex = 8;
            // 
            // lblPassword
            // 
            lblPassword.Location = new Point(529, 96);
            lblPassword.Name = "lblPassword";
            lblPassword.Size = new Size(100, 20);
            lblPassword.TabIndex = 9;
            lblPassword.Text = "EWS Password";
            // 
            // txtPassword
            // 
            txtPassword.Location = new Point(629, 93);
            txtPassword.Name = "txtPassword";
            txtPassword.Size = new Size(150, 23);
            txtPassword.TabIndex = 10;
            txtPassword.UseSystemPasswordChar = true;
            // 
            // btnAdd
            // 
            btnAdd.BackColor = Color.FromArgb(0, 150, 214);
            btnAdd.Cursor = Cursors.Hand;
            btnAdd.FlatStyle = FlatStyle.Flat;
            btnAdd.Font = new Font("HP Simplified", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnAdd.ForeColor = Color.White;
            btnAdd.Location = new Point(789, 90);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new Size(100, 32);
            btnAdd.TabIndex = 11;
            btnAdd.Text = "Add";
            btnAdd.UseVisualStyleBackColor = false;
            btnAdd.Click += btnAdd_Click;
            // 
            // grdDevices
            // 
            grdDevices.AllowUserToAddRows = false;
            grdDevices.AllowUserToDeleteRows = false;
            grdDevices.AutoGenerateColumns = false;
            grdDevices.BackgroundColor = Color.White;
            grdDevices.Columns.AddRange(new DataGridViewColumn[] { colEdit, colSelect, colPrinterIP, colHostName, colEWSPwd, colModel, colStatus, colReason, colDeviceId });
            grdDevices.Location = new Point(29, 130);
            grdDevices.Name = "grdDevices";
            grdDevices.RowHeadersVisible = false;
            grdDevices.Size = new Size(942, 210);
            grdDevices.TabIndex = 12;
            grdDevices.CellContentClick += grdDevices_CellContentClick;
            grdDevices.CellFormatting += grdDevices_CellFormatting;
            // 
            // colEdit
            // 
            colEdit.Name = "colEdit";
            // 
            // colSelect
            // 
            colSelect.Name = "colSelect";
            // 
            // colPrinterIP
            // 
            colPrinterIP.Name = "colPrinterIP";
            colPrinterIP.ReadOnly = true;
            // 
            // colHostName
            // 
            colHostName.Name = "colHostName";
            colHostName.ReadOnly = true;
            // 
            // colEWSPwd
            // 
            colEWSPwd.Name = "colEWSPwd";
            colEWSPwd.ReadOnly = true;
            // 
            // colModel
            // 
            colModel.Name = "colModel";
            colModel.ReadOnly = true;
            // 
            // colStatus
            // 
            colStatus.Name = "colStatus";
            colStatus.ReadOnly = true;
            // 
            // colReason
            // 
            colReason.Name = "colReason";
            colReason.ReadOnly = true;
            // 
            // colDeviceId
            // 
            colDeviceId.DataPropertyName = "DeviceId";
            colDeviceId.Name = "colDeviceId";
            colDeviceId.ReadOnly = true;
            // 
            // chkNoEWSPwd
            // 
            chkNoEWSPwd.Location = new Point(29, 352);
            chkNoEWSPwd.Name = "chkNoEWSPwd";
            chkNoEWSPwd.Size = new Size(330, 24);
            chkNoEWSPwd.TabIndex = 13;
            chkNoEWSPwd.Text = "The devices have no EWS password";
            chkNoEWSPwd.CheckedChanged += chkNoEWSPwd_CheckedChanged;
            // 
            // lblAllPassword
            // 
            lblAllPassword.Location = new Point(369, 355);
            lblAllPassword.Name = "lblAllPassword";
            lblAllPassword.Size = new Size(220, 20);
            lblAllPassword.TabIndex = 14;
            lblAllPassword.Text = "EWS password for all devices";
            // 
            // txtAllPassword
            // 
            txtAllPassword.Location = new Point(589, 352);
            txtAllPassword.Name = "txtAllPassword";
            txtAllPassword.Size = new Size(190, 23);
            txtAllPassword.TabIndex = 15;
            txtAllPassword.UseSystemPasswordChar = true;
            txtAllPassword.TextChanged += txtAllPassword_TextChanged;
            // 
            // btnCheck
            // 
            btnCheck.BackColor = Color.FromArgb(0, 150, 214);
            btnCheck.Cursor = Cursors.Hand;
            btnCheck.FlatStyle = FlatStyle.Flat;
            btnCheck.Font = new Font("HP Simplified", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnCheck.ForeColor = Color.White;
            btnCheck.Location = new Point(29, 398);
            btnCheck.Name = "btnCheck";
            btnCheck.Size = new Size(225, 50);
            btnCheck.TabIndex = 16;
            btnCheck.Text = "Check passwords";
            btnCheck.UseVisualStyleBackColor = false;
            btnCheck.Click += btnCheck_Click;
            // 
            // btnContinue
            // 
            btnContinue.BackColor = Color.FromArgb(0, 150, 214);
            btnContinue.Cursor = Cursors.Hand;
            btnContinue.FlatStyle = FlatStyle.Flat;
            btnContinue.Font = new Font("HP Simplified", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnContinue.ForeColor = Color.White;
            btnContinue.Location = new Point(746, 398);
            btnContinue.Name = "btnContinue";
            btnContinue.Size = new Size(225, 50);
            btnContinue.TabIndex = 17;
            btnContinue.Text = "Continue";
            btnContinue.UseVisualStyleBackColor = false;
            btnContinue.Click += btnContinue_Click;
            // 
            // frmIdentifyDevices
            // 
            AutoScaleDimensions = new SizeF(7F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new Size(995, 460);
            Controls.Add(btnContinue);
            Controls.Add(btnCheck);
            Controls.Add(txtAllPassword);
            Controls.Add(lblAllPassword);
            Controls.Add(chkNoEWSPwd);
            Controls.Add(grdDevices);
            Controls.Add(btnAdd);
            Controls.Add(txtPassword);
            Controls.Add(lblPassword);
            Controls.Add(txtHost);
            Controls.Add(lblHost);
            Controls.Add(txtIP);
            Controls.Add(lblIP);
            Controls.Add(lblStatus);
            Controls.Add(btnUpload);
            Controls.Add(btnTemplate);
            Controls.Add(btnScan);
            Controls.Add(lblTitle);
            Font = new Font("HP Simplified", 9.749999F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(3, 4, 3, 4);
            Name = "frmIdentifyDevices";
            Text = "Identify Devices";
            FormClosing += frmIdentifyDevices_FormClosing;
            Load += frmIdentifyDevices_Load;
            ((System.ComponentModel.ISupportInitialize)grdDevices).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
