#region Using Directives

using System;
using System.Drawing;
using System.Security;
using System.Windows.Forms;

#endregion

namespace ElnoNia
{
    /// <summary>
    /// Identify Devices page of the wizard, shown as an MDI child: the device grid, bound to
    /// Common.dtGBLPrinterInput and set up by Common.DataGridResize.
    /// </summary>
    public class frmIdentifyDevices : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        private Label lblTitle;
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

            Common.DataGridResize(ref grdDevices);
            grdDevices.DataSource = Common.dtGBLPrinterInput;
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
            lblTitle.Text = "Identify Devices";
            // 
            // grdDevices
            // 
            grdDevices.AllowUserToAddRows = false;
            grdDevices.AutoGenerateColumns = false;
            grdDevices.BackgroundColor = Color.White;
            grdDevices.Columns.AddRange(new DataGridViewColumn[] { colEdit, colSelect, colPrinterIP, colHostName, colEWSPwd, colModel, colStatus, colReason, colDeviceId });
            grdDevices.Location = new Point(29, 130);
            grdDevices.Name = "grdDevices";
            grdDevices.RowHeadersVisible = false;
            grdDevices.Size = new Size(942, 240);
            grdDevices.TabIndex = 1;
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
            // 
            // colHostName
            // 
            colHostName.Name = "colHostName";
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
            // 
            // frmIdentifyDevices
            // 
            AutoScaleDimensions = new SizeF(7F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.Color.White;
            ClientSize = new Size(995, 460);
            Controls.Add(grdDevices);
            Controls.Add(lblTitle);
            Font = new Font("HP Simplified", 9.749999F, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.None;
            Margin = new Padding(3, 4, 3, 4);
            Name = "frmIdentifyDevices";
            Text = "Identify Devices";
            Load += frmIdentifyDevices_Load;
            ((System.ComponentModel.ISupportInitialize)grdDevices).EndInit();
            ResumeLayout(false);
        }
    }
}
