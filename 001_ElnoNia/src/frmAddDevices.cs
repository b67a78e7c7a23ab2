#region Using Directives

using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace ElnoNia
{
    /// <summary>
    /// Add Devices page of the wizard, shown as an MDI child: pushes the proxy of Network Config to
    /// each selected device whose password check passed, and shows each outcome in Status and
    /// Reason.
    /// </summary>
    public class frmAddDevices : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Label lblTitle;
        private Label lblInfo;
        private DataGridView grdDevices;
        private DataGridViewTextBoxColumn colPrinterIP;
        private DataGridViewTextBoxColumn colHostName;
        private DataGridViewTextBoxColumn colStatus;
        private DataGridViewTextBoxColumn colReason;
        private Button btnAdd;

        public frmAddDevices()
        {
            InitializeComponent();
        }

        private void frmAddDevices_Load(object sender, EventArgs e)
        {
            Form getParent = MdiParent;
            ((PictureBox)getParent.Controls["pnlBreadcrumbs"].Controls["pbBreadcrumbs"]).Image = Properties.Resources.BC5_Add;
            PictureBox homeIcon = (PictureBox)getParent.Controls["pnlBreadcrumbs"].Controls["pbHome"];
            homeIcon.Image = Properties.Resources.Home_Blue;
            homeIcon.Enabled = true;

            lblTitle.Text = Localization.Instance.GetTranslationFromKey("Pg_Add_Title");
            lblInfo.Text = Localization.Instance.GetTranslationFromKey("Pg_Add_Info");
            colPrinterIP.HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_IP");
            colHostName.HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_Host");
            colStatus.HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_Status");
            colReason.HeaderText = Localization.Instance.GetTranslationFromKey("Pg_Manual_Reason");
            btnAdd.Text = Localization.Instance.GetTranslationFromKey("Pg_Add_Push");

            grdDevices.DataSource = Common.dtGBLPrinterInput;
        }

        /// <summary>
        /// Pushes the proxy to each selected device whose password check passed; with no proxy
        /// configured nothing is pushed, and the rows say so.
        /// </summary>
        private async void btnAdd_Click(object sender, EventArgs e)
        {
            btnAdd.Enabled = false;
            foreach (DataRow device in Common.dtGBLPrinterInput.Rows)
            {
                if (!(device["Select"] is bool) || !(bool)device["Select"] || device["Status"].ToString() != "Valid")
                {
                    continue;
                }
                if (string.IsNullOrEmpty(Common.GBLProxyServer))
                {
                    device["Reason"] = Localization.Instance.GetTranslationFromKey("Pg_Add_NoProxy");
                    continue;
                }
                try
                {
                    frmIdentifyDevices.UseEwsPassword(frmIdentifyDevices.GetEwsPassword(device));
                    await DeviceProxy.PerformProxyServerOperations(device["PrinterIP"].ToString());
                    device["Status"] = "Added";
                    device["Reason"] = "";
                }
                catch (Exception ex)
                {
                    device["Status"] = "Failed";
                    device["Reason"] = ex.InnerException?.Message ?? ex.Message;
                }
            }
            btnAdd.Enabled = true;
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
            grdDevices = new DataGridView();
            colPrinterIP = new DataGridViewTextBoxColumn();
            colHostName = new DataGridViewTextBoxColumn();
            colStatus = new DataGridViewTextBoxColumn();
            colReason = new DataGridViewTextBoxColumn();
            btnAdd = new Button();
            ((System.ComponentModel.ISupportInitialize)grdDevices).BeginInit();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Font = new Font("HP Simplified", 18F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblTitle.Location = new Point(24, 31);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(947, 28);
            lblTitle.TabIndex = 0;
            lblTitle.Text = "Add Devices";
            // 
            // lblInfo
            // 
            lblInfo.Font = new Font("HP Simplified Light", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblInfo.Location = new Point(29, 70);
            lblInfo.Name = "lblInfo";
            lblInfo.Size = new Size(935, 50);
            lblInfo.TabIndex = 1;
            lblInfo.Text = "Push the proxy settings to the selected devices whose password check passed.";
            // 
            // grdDevices
            // 
            grdDevices.AllowUserToAddRows = false;
            grdDevices.AllowUserToDeleteRows = false;
            grdDevices.AutoGenerateColumns = false;
            grdDevices.BackgroundColor = Color.White;
            grdDevices.Columns.AddRange(new DataGridViewColumn[] { colPrinterIP, colHostName, colStatus, colReason });
            grdDevices.Location = new Point(29, 130);
            grdDevices.Name = "grdDevices";
            grdDevices.ReadOnly = true;
            grdDevices.RowHeadersVisible = false;
            grdDevices.Size = new Size(942, 240);
            grdDevices.TabIndex = 2;
            // 
            // colPrinterIP
            // 
            colPrinterIP.DataPropertyName = "PrinterIP";
            colPrinterIP.Name = "colPrinterIP";
            colPrinterIP.Width = 150;
            // 
            // colHostName
            // 
            colHostName.DataPropertyName = "HostName";
            colHostName.Name = "colHostName";
            colHostName.Width = 150;
            // 
            // colStatus
            // 
            colStatus.DataPropertyName = "Status";
            colStatus.Name = "colStatus";
            colStatus.Width = 100;
            // 
            // colReason
            // 
            colReason.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            colReason.DataPropertyName = "Reason";
            colReason.Name = "colReason";
            // 
            // btnAdd
            // 
            btnAdd.BackColor = Color.FromArgb(0, 150, 214);
            btnAdd.Cursor = Cursors.Hand;
            btnAdd.FlatStyle = FlatStyle.Flat;
            btnAdd.Font = new Font("HP Simplified", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            btnAdd.ForeColor = Color.White;
            btnAdd.Location = new Point(746, 388);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new Size(225, 50);
            btnAdd.TabIndex = 3;
            btnAdd.Text = "Add devices";
            btnAdd.UseVisualStyleBackColor = false;
            btnAdd.Click += btnAdd_Click;
            // 
            // frmAddDevices
            // 
            AutoScaleDimensions = new SizeF(7F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new Size(995, 460);
            Controls.Add(btnAdd);
            Controls.Add(grdDevices);
            Controls.Add(lblInfo);
            Controls.Add(lblTitle);
            Font = new Font("HP Simplified", 9.749999F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(3, 4, 3, 4);
            Name = "frmAddDevices";
            Text = "Add Devices";
            Load += frmAddDevices_Load;
            ((System.ComponentModel.ISupportInitialize)grdDevices).EndInit();
            ResumeLayout(false);
        }
    }
}
