using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ExtendedFunctions;



namespace UserControls
{
    public class LocalBackupForm : Form
    {
        /// <summary>
        /// Non-client left button down message.
        /// </summary>
        private const int WM_NCLBUTTONDOWN = 161;

        /// <summary>
        /// Hit test value for the caption area.
        /// </summary>
        private const int HT_CAPTION = 2;

        /// <summary>
        /// Items selected for backup.
        /// </summary>
        private ExtendedList<string> _selectedFiles;

        /// <summary>
        /// True when items were already selected when the form was loaded.
        /// </summary>
        private bool isBtnEnabledAtLoad;

        /// <summary>
        /// Local backup form
        /// </summary>
        /// <param name="bkpSetName">backup set name</param>
        /// <param name="userName">user name</param>
        /// <param name="drivesInfo">drivers list</param>
        public LocalBackupForm(string bkpSetName, string userName, Dictionary<string, System.IO.DriveType> drivesInfo)
        {
            CustomTreeView.BackupSetName = bkpSetName;
            CustomTreeView.UserName = userName;
            CustomTreeView.DrivesInfo = drivesInfo;
            InitializeComponent();
            this.Icon = UserControls.Properties.Resources.form_icon;
            this.Text = IDComponent.Utility.Util.ProductName;
            this.BackColor = IDComponent.AppResource.AppColors.APP_BACKGRND;
            this.customTreeView1.ItemsAddedRemvdFrmTreeView += customTreeView1_ItemsAddedRemvdFrmTreeView;
            if (IDComponent.Localization.LocalizationResourceManager.Instance.UserChosenLanguage != "en-US")
            {
                UserControls.Utility.LocalizationUtility.RenderControls(this);
            }
            this.customTreeView1.AddOrRemoveExcludeItem += new EventHandler<ExcludeItemEventArgs>(customTreeView1_AddOrRemoveExcludeItem);
        }

        /// <summary>
        /// Local backup form
        /// </summary>
        public LocalBackupForm()
        {
            InitializeComponent();
            this.BackColor = IDComponent.AppResource.AppColors.APP_BACKGRND;
            this.customTreeView1.ItemsAddedRemvdFrmTreeView += customTreeView1_ItemsAddedRemvdFrmTreeView;
            if (IDComponent.Localization.LocalizationResourceManager.Instance.UserChosenLanguage != "en-US")
            {
                UserControls.Utility.LocalizationUtility.RenderControls(this);
            }
            this.customTreeView1.AddOrRemoveExcludeItem += new EventHandler<ExcludeItemEventArgs>(customTreeView1_AddOrRemoveExcludeItem);
        }

        /// <summary>
        /// Sends a message to a window-Windows api's
        /// </summary>
        /// <param name="Msg">Message</param>
        /// <param name="wParam">wParam</param>
        /// <param name="lParam">lParam</param>
        /// <returns>Result of the message processing</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

        /// <summary>
        /// Release capture payment backup for-Windows api's
        /// </summary>
        /// <returns>Release capture value</returns>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ReleaseCapture();

        /// <summary>
        /// Notifies treeview to change the running status of Enumeration thread.
        /// </summary>
        /// <param name="isEnumRunning">new status of Enumeration thread</param>
        public void UpdateEnumRunningStatus(bool isEnumRunning)
        {
            this.customTreeView1.IsEnumRunning = isEnumRunning;
        }

        /// <summary>
        /// Updates the backupset name to treeview.
        /// </summary>
        /// <param name="backupsetName">backupset name</param>
        public void UpdateBackusetName(string backupsetName)
        {
            CustomTreeView.BackupSetName = backupsetName;
        }

        /// <summary>
        /// Updates operation to backup exclude set list
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An event from treeview</param>
        void customTreeView1_AddOrRemoveExcludeItem(object sender, ExcludeItemEventArgs e)
        {

            IDComponent.Utility.Util objUtil = new IDComponent.Utility.Util(IDComponent.Utility.Util.GetLocalPath(), Application.StartupPath);
            objUtil.AddItemExcludeList(e.FileOrFolder, e.Item);

            IDComponent.TCP.TCPClientWrapper.Instance.SendMessage(new IDComponent.TCP.TCPCommand(IDComponent.TCP.Commands.NOTIFY_EXCLUDE_LIST_UPDATED, string.Empty));
            IDComponent.MFTEnumeration.ExcludedItems.Instance.RefreshExcludedItemsLists();
        }

        /// <summary>
        /// Updates ok button status by controls event.
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An event from treeview</param>
        void customTreeView1_ItemsAddedRemvdFrmTreeView(object sender, EventArgs e)
        {
            if (this.customTreeView1.Items.Count > 0 
                || isBtnEnabledAtLoad)
            {
                if (btnOk.Enabled == false)
                {
                    btnOk.Enabled = true;
                    btnOk.Select();
                }
            }
            else if (this.customTreeView1.Items.Count == 0
                     && btnOk.Enabled
                     && !isBtnEnabledAtLoad)
            {
                btnOk.Enabled = false;
            }
        }

        /// <summary>
        /// Adds mapped drive items to the tree view items.
        /// </summary>
        /// <param name="mapped_items">mapped drivers list</param>
        public void customTreeView1_MappedDriveItemsAdded(List<string> mapped_items)
        {
            IDComponent.Utility.Util objUtil = new IDComponent.Utility.Util(IDComponent.Utility.Util.GetLocalPath(), Application.StartupPath);
            string strErroredPath = string.Empty;

            foreach (string item in mapped_items)
            {
                try
                {
                    strErroredPath = item;
                    this.customTreeView1.Items.Add(item);
                }
                catch (Exception)
                {
                    objUtil.Write_Trace("Error while accessing the path : " + strErroredPath);
                }
            }
        }

        /// <summary>
        /// Getter and setter for selected files.
        /// </summary>
        public ExtendedList<string> SelectedFiles
        {
            get
            {
                return _selectedFiles;
            }
            set
            {
                _selectedFiles = value;
                this.customTreeView1.Items = _selectedFiles;
            }
        }

        #region Private Method
        /// <summary>
        /// Cancel the expand threads and close the form.
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An event from treeview</param>
        private void pic_Close_Click(object sender, EventArgs e)
        {
            this.customTreeView1.CancelExpandThreads = true;
            this.Close();
        }

        /// <summary>
        /// Drag event for payment Local Backup form
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An mouse click event </param>
        void LocalBackupForm_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
            catch (Exception)
            {

                throw;
            }
        }

        /// <summary>
        /// Cancel the expand threads and close current window.
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An event from treeview</param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.customTreeView1.CancelExpandThreads = true;
            this.Close();
        }

        /// <summary>
        /// Cancel the expand threads and store the selected items.
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An event from treeview</param>
        private void btnOk_Click(object sender, EventArgs e)
        {
            this.customTreeView1.CancelExpandThreads = true;
            if (customTreeView1.Items.Contains("This PC"))
            {
                customTreeView1.Items.Remove("This PC");
            }
            _selectedFiles = new ExtendedList<string>(customTreeView1.Items);
        }

        /// <summary>
        /// Draws the header background of the form.
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An event from treeview</param>
        private void LocalBackupForm_Paint(object sender, PaintEventArgs e)
        {
            Graphics formGraphics = e.Graphics;  //surface upon which the LocalBackupForm is to be drawn.
            //Rectangle for outer border of the form.
            Rectangle RectOuterBorder = new Rectangle(-1, -1, this.Width + 1, this.Height + 1);
            RectOuterBorder = new Rectangle(2, 0, this.Width - 3, PictureBox1.Bottom + 6);
            Pen objOuterPen = new Pen(Color.FromArgb(234, 241, 247), 1);
            this.DrawRoundedRectangle(formGraphics, RectOuterBorder, 1, objOuterPen, Color.FromArgb(234, 241, 247));
            objOuterPen.Dispose();
        }

        /// <summary>
        /// Clear the items and cancel the expand threads.
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An event from treeview</param>
        private void LocalBackupForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.customTreeView1.Items != null)
            {
                this.customTreeView1.Items.Clear();
                GC.Collect();
            }
            this.customTreeView1.CancelExpandThreads = true;
        }

        /// <summary>
        /// Enable Ok button by are items selected in tree.
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An event from treeview</param>
        private void LocalBackupForm_Load(object sender, EventArgs e)
        {
            try
            {
                if (SelectedFiles.Count == 0)
                {
                    btnOk.Enabled = false;
                }
                else
                {
                    isBtnEnabledAtLoad = true;
                }
                PictureBox1.Image = (Properties.Resources.popup_logo);
            }
            catch
            {
                //Skip
            }
        }

        /// <summary>
        /// Change the selection colour on enter.
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An event from treeview</param>
        private void btnEnter(object sender, EventArgs e)
        {
            if ((sender as CustomButton).Text == "&OK")
            {
                (sender as CustomButton).CustomStyle.NormalColor = Color.FromArgb(220, 241, 255);
            }
            else if ((sender as CustomButton).Text == "&Cancel")
            {
                (sender as CustomButton).CustomStyle.NormalColor = Color.FromArgb(220, 241, 255);
            }
        }

        /// <summary>
        /// Change the selected colour on leave.
        /// </summary>
        /// <param name="sender">An object containing the event data.</param>
        /// <param name="e">An event from treeview</param>
        private void btnLeave(object sender, EventArgs e)
        {
            if ((sender as CustomButton).Text == "&OK")
            {
                (sender as CustomButton).CustomStyle.NormalColor = Color.FromArgb(0, 113, 188);
            }
            else if ((sender as CustomButton).Text == "&Cancel")
            {
                (sender as CustomButton).CustomStyle.NormalColor = Color.White;
            }
        }

        /// <summary>
        /// Draws a filled rounded rectangle.
        /// </summary>
        /// <param name="gfx">graphics</param>
        /// <param name="Bounds">rectangle bounds</param>
        /// <param name="CornerRadius">rectangle corner radius</param>
        /// <param name="DrawPen">pen</param>
        /// <param name="FillColor">rectangle fill colour</param>
        private void DrawRoundedRectangle(System.Drawing.Graphics gfx, System.Drawing.Rectangle Bounds, int CornerRadius, System.Drawing.Pen DrawPen, System.Drawing.Color FillColor)
        {
            try
            {

                int strokeOffset = Convert.ToInt32(Math.Ceiling(DrawPen.Width));
                Bounds = System.Drawing.Rectangle.Inflate(Bounds, -strokeOffset, -strokeOffset);

                DrawPen.EndCap = DrawPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
                System.Drawing.Drawing2D.GraphicsPath gfxPath = new System.Drawing.Drawing2D.GraphicsPath();
                gfxPath.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
                gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
                gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
                gfxPath.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
                gfxPath.CloseAllFigures();
                gfx.FillPath(new SolidBrush(FillColor), gfxPath);
                gfx.DrawPath(DrawPen, gfxPath);
            }
            catch
            {
                //skip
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

        #region Windows Form Designer generated code

      
        /// <summary>
        /// Required method for Designer support - do not modify
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LocalBackupForm));
            this.pic_Close = new System.Windows.Forms.PictureBox();
            this.customTreeView1 = new UserControls.CustomTreeView();
            this.lblSelectFilesForBkp = new System.Windows.Forms.Label();
            this.PictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnOk = new UserControls.CustomButton();
            this.btnCancel_LocalBkp = new UserControls.CustomButton();
            ((System.ComponentModel.ISupportInitialize)(this.pic_Close)).BeginInit();
            this.SuspendLayout();
            // 
            // pic_Close
            // 
            this.pic_Close.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.pic_Close.BackColor = System.Drawing.Color.Transparent;
            this.pic_Close.Image = ((System.Drawing.Image)(resources.GetObject("pic_Close.Image")));
            this.pic_Close.Location = new System.Drawing.Point(625, 16);
            this.pic_Close.Name = "pic_Close";
            this.pic_Close.Size = new System.Drawing.Size(9, 10);
            this.pic_Close.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pic_Close.TabIndex = 43;
            this.pic_Close.TabStop = false;
            this.pic_Close.Visible = false;
            this.pic_Close.Click += new System.EventHandler(this.pic_Close_Click);
            // 
            // customTreeView1
            // 
            this.customTreeView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.customTreeView1.CancelExpandThreads = false;
            this.customTreeView1.Items = new ExtendedList<string>();
            this.customTreeView1.Location = new System.Drawing.Point(20, 75);
            this.customTreeView1.Name = "customTreeView1";
            this.customTreeView1.Size = new System.Drawing.Size(657, 430);
            this.customTreeView1.TabIndex = 50;
            // 
            // lblSelectFilesForBkp
            // 
            this.lblSelectFilesForBkp.AutoSize = true;
            this.lblSelectFilesForBkp.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSelectFilesForBkp.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
            this.lblSelectFilesForBkp.Location = new System.Drawing.Point(50,20);
            this.lblSelectFilesForBkp.BackColor = System.Drawing.Color.Transparent;
            this.lblSelectFilesForBkp.Name = "lblSelectFilesForBkp";
            this.lblSelectFilesForBkp.Size = new System.Drawing.Size(227, 20);
            this.lblSelectFilesForBkp.TabIndex = 51;
            this.lblSelectFilesForBkp.Text = "Select files / folders for Backup";
            // 
            // PictureBox1
            // 
            this.PictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.PictureBox1.Image = global::UserControls.Properties.Resources.popup_screen_logo1;
            this.PictureBox1.Location = new System.Drawing.Point(18, 9);
            this.PictureBox1.Name = "pictureBox1";
            this.PictureBox1.Size = new System.Drawing.Size(33, 44);
            this.PictureBox1.TabIndex = 137;
            this.PictureBox1.TabStop = false;
            // 
            // btnOk
            // 
            this.btnOk.AutoSize = true;
            this.btnOk.BackColor = System.Drawing.Color.Transparent;
            this.btnOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.FlatAppearance.BorderSize = 0;
            this.btnOk.CornerRadius.All = 0;
            this.btnOk.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnOk.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnOk.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnOk.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnOk.ForeColor = System.Drawing.Color.White; 
            this.btnOk.Location = new System.Drawing.Point(477, 553);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(88, 27);
            this.btnOk.TabIndex = 52;
            this.btnOk.Text = "&OK";
            this.btnOk.UseVisualStyleBackColor = false;
            this.btnOk.CustomStyle.NormalColor = Color.FromArgb(0, 113, 188);
            this.btnOk.CustomStyle.SelectionColor = Color.FromArgb(0, 113, 188);
            this.btnOk.CustomStyle.MouseHoverBorderColor = Color.FromArgb(0, 53, 96);
            this.btnCancel_LocalBkp.CustomStyle.MouseHoverColor = Color.FromArgb(220, 241, 255);
            this.btnOk.CustomStyle.ClickColor = Color.FromArgb(0, 73, 122);
            this.btnOk.CustomStyle.ClickBorderColor =Color.FromArgb(0, 73, 122);
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            this.btnOk.Enter += new System.EventHandler(btnEnter);
            this.btnOk.Leave += new System.EventHandler(btnLeave);
            // 
            // btnCancel_LocalBkp
            // 
            this.btnCancel_LocalBkp.AutoSize = true;
            this.btnCancel_LocalBkp.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel_LocalBkp.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel_LocalBkp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel_LocalBkp.FlatAppearance.BorderSize = 0;
            this.btnCancel_LocalBkp.CornerRadius.All = 0;
            this.btnCancel_LocalBkp.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnCancel_LocalBkp.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnCancel_LocalBkp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancel_LocalBkp.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.btnCancel_LocalBkp.ForeColor = System.Drawing.Color.FromArgb( 0, 113, 188);
            this.btnCancel_LocalBkp.Location = new System.Drawing.Point(579, 553);
            this.btnCancel_LocalBkp.Name = "btnCancel_LocalBkp";
            this.btnCancel_LocalBkp.Size = new System.Drawing.Size(88, 27);
            this.btnCancel_LocalBkp.TabIndex = 53;
            this.btnCancel_LocalBkp.Text = "&Cancel";
            this.btnCancel_LocalBkp.UseVisualStyleBackColor = false;
            this.btnCancel_LocalBkp.BorderThicknes = 1;
            this.btnCancel_LocalBkp.CustomStyle.BorderColor = Color.FromArgb(0, 113, 188);
            this.btnCancel_LocalBkp.CustomStyle.NormalColor = Color.White;
            this.btnCancel_LocalBkp.CustomStyle.SelectionColor = Color.White;
            this.btnCancel_LocalBkp.CustomStyle.MouseHoverBorderColor = Color.FromArgb(0, 73, 122);
            this.btnCancel_LocalBkp.CustomStyle.MouseHoverColor = Color.FromArgb(220, 241, 255);
            this.btnCancel_LocalBkp.CustomStyle.ClickColor = Color.FromArgb(169, 214, 244);
            this.btnCancel_LocalBkp.CustomStyle.ClickBorderColor = Color.FromArgb(0, 73, 122);
            this.btnCancel_LocalBkp.Click += new System.EventHandler(this.btnCancel_Click);
            this.btnCancel_LocalBkp.Enter += new System.EventHandler(btnEnter);
            this.btnCancel_LocalBkp.Leave += new System.EventHandler(btnLeave);
            // 
            // LocalBackupForm
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.btnCancel_LocalBkp;
            this.ClientSize = new System.Drawing.Size(700, 600);
            this.MinimumSize = new System.Drawing.Size(700, 600);
            this.Controls.Add(this.btnCancel_LocalBkp);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lblSelectFilesForBkp);
            this.Controls.Add(this.PictureBox1);
            this.Controls.Add(this.customTreeView1);
            this.Controls.Add(this.pic_Close);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.ControlBox = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Text = "BriveDor";
            this.Name = "LocalBackupForm";
            this.ShowIcon= false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LocalBackupForm_FormClosing);
            this.Load += new System.EventHandler(this.LocalBackupForm_Load);
            this.Paint += new PaintEventHandler(this.LocalBackupForm_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.LocalBackupForm_MouseDown);
            ((System.ComponentModel.ISupportInitialize)(this.pic_Close)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// the Picture box  Close.
        /// </summary>
        private System.Windows.Forms.PictureBox pic_Close;
        /// <summary>
        /// custom tree view control.
        /// </summary>
        private CustomTreeView customTreeView1;
        /// <summary>
        /// label for select files for backup.
        /// </summary>
        private System.Windows.Forms.Label lblSelectFilesForBkp;
        /// <summary>
        /// Btn ok.
        /// </summary>
        private CustomButton btnOk;
        /// <summary>
        /// Btn cancel.
        /// </summary>
        private CustomButton btnCancel_LocalBkp;
        /// <summary>
        /// Picture box 1.
        /// </summary>
        private System.Windows.Forms.PictureBox PictureBox1;
        #endregion
    }
}
