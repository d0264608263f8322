#pragma warning disable CS1591
namespace BackupTray
{
    partial class frmbkpProgress
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmbkpProgress));
            this.panelBackupProg = new System.Windows.Forms.Panel();
            this.flowSchBkpTimeEstimated = new System.Windows.Forms.FlowLayoutPanel();
            this.lblTimeLeft = new System.Windows.Forms.Label();
            this.lblTimeLeftVal = new System.Windows.Forms.Label();
            this.flowSchBkpTimeElapsed = new System.Windows.Forms.FlowLayoutPanel();
            this.lblTimeElapsed = new System.Windows.Forms.Label();
            this.lblTimeElapsedVal = new System.Windows.Forms.Label();
            this.bufferedPanel1 = new UserControls.BufferedFlowLayoutPanel();
            this.lblBWUsage = new System.Windows.Forms.Label();
            this.sliderBandwidth = new System.Windows.Forms.TrackBar();
            this.lbl_BWPercentage = new System.Windows.Forms.Label();
            this.pic_BWHelp = new System.Windows.Forms.PictureBox();
            this.pic_AutoPauseHelp = new System.Windows.Forms.PictureBox();
            this.lblProgressText = new System.Windows.Forms.Label();
            this.bufPanel_PauseStop = new UserControls.BufferedPanel();
            this.customButton2 = new UserControls.CustomButton();
            this.customButton1 = new UserControls.CustomButton();
            this.progressBarBkp = new UserControls.ProgressBar();
            this.lblProgPerc = new System.Windows.Forms.Label();
            this.lblFilePath = new System.Windows.Forms.Label();
            this.lblUserName_frmBkpProgress = new System.Windows.Forms.Label();
            this.lblBkpRestProg = new System.Windows.Forms.Label();
            this.timer_BkpProgress = new System.Windows.Forms.Timer(this.components);
            this.toolTips = new System.Windows.Forms.ToolTip(this.components);
            this.pnlSyncProgress = new System.Windows.Forms.Panel();
            this.pic_SyncPause = new System.Windows.Forms.PictureBox();
            this.lblSyncProgress = new System.Windows.Forms.Label();
            this.lblSyncStatus = new System.Windows.Forms.Label();
            this.pictBkpHide = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.pictBoxLogo = new System.Windows.Forms.PictureBox();
            this.panelBackupProg.SuspendLayout();
            this.flowSchBkpTimeEstimated.SuspendLayout();
            this.flowSchBkpTimeElapsed.SuspendLayout();
            this.bufferedPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sliderBandwidth)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pic_BWHelp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pic_AutoPauseHelp)).BeginInit();
            this.bufPanel_PauseStop.SuspendLayout();
            this.pnlSyncProgress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_SyncPause)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBkpHide)).BeginInit();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictBoxLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // panelBackupProg
            // 
            this.panelBackupProg.BackColor = System.Drawing.Color.Transparent;
            this.panelBackupProg.Controls.Add(this.flowSchBkpTimeEstimated);
            this.panelBackupProg.Controls.Add(this.flowSchBkpTimeElapsed);
            this.panelBackupProg.Controls.Add(this.bufferedPanel1);
            this.panelBackupProg.Controls.Add(this.lblProgressText);
            this.panelBackupProg.Controls.Add(this.bufPanel_PauseStop);
            this.panelBackupProg.Controls.Add(this.progressBarBkp);
            this.panelBackupProg.Controls.Add(this.lblProgPerc);
            this.panelBackupProg.Controls.Add(this.lblFilePath);
            this.panelBackupProg.Location = new System.Drawing.Point(4, 48);
            this.panelBackupProg.Name = "panelBackupProg";
            this.panelBackupProg.Size = new System.Drawing.Size(432, 194);
            this.panelBackupProg.TabIndex = 30;
            this.panelBackupProg.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmbkpProgress_MouseDown);
            this.panelBackupProg.MouseHover += new System.EventHandler(this.Panels_MouseHover);
            // 
            // flowSchBkpTimeEstimated
            // 
            this.flowSchBkpTimeEstimated.Controls.Add(this.lblTimeLeft);
            this.flowSchBkpTimeEstimated.Controls.Add(this.lblTimeLeftVal);
            this.flowSchBkpTimeEstimated.Location = new System.Drawing.Point(198, 159);
            this.flowSchBkpTimeEstimated.Name = "flowSchBkpTimeEstimated";
            this.flowSchBkpTimeEstimated.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.flowSchBkpTimeEstimated.Size = new System.Drawing.Size(231, 24);
            this.flowSchBkpTimeEstimated.TabIndex = 58;
            this.flowSchBkpTimeEstimated.Visible = false;
            // 
            // lblTimeLeft
            // 
            this.lblTimeLeft.AutoSize = true;
            this.lblTimeLeft.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTimeLeft.Location = new System.Drawing.Point(3, 5);
            this.lblTimeLeft.Name = "lblTimeLeft";
            this.lblTimeLeft.Size = new System.Drawing.Size(100, 15);
            this.lblTimeLeft.TabIndex = 4;
            this.lblTimeLeft.Text = "Estimated Time: ";
            // 
            // lblTimeLeftVal
            // 
            this.lblTimeLeftVal.AutoSize = true;
            this.lblTimeLeftVal.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTimeLeftVal.Location = new System.Drawing.Point(109, 5);
            this.lblTimeLeftVal.Name = "lblTimeLeftVal";
            this.lblTimeLeftVal.Size = new System.Drawing.Size(55, 15);
            this.lblTimeLeftVal.TabIndex = 56;
            this.lblTimeLeftVal.Text = "00:00:15";
            // 
            // flowSchBkpTimeElapsed
            // 
            this.flowSchBkpTimeElapsed.Controls.Add(this.lblTimeElapsed);
            this.flowSchBkpTimeElapsed.Controls.Add(this.lblTimeElapsedVal);
            this.flowSchBkpTimeElapsed.Location = new System.Drawing.Point(3, 159);
            this.flowSchBkpTimeElapsed.Name = "flowSchBkpTimeElapsed";
            this.flowSchBkpTimeElapsed.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.flowSchBkpTimeElapsed.Size = new System.Drawing.Size(192, 24);
            this.flowSchBkpTimeElapsed.TabIndex = 57;
            this.flowSchBkpTimeElapsed.Visible = false;
            // 
            // lblTimeElapsed
            // 
            this.lblTimeElapsed.AutoSize = true;
            this.lblTimeElapsed.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTimeElapsed.Location = new System.Drawing.Point(3, 5);
            this.lblTimeElapsed.Name = "lblTimeElapsed";
            this.lblTimeElapsed.Size = new System.Drawing.Size(90, 15);
            this.lblTimeElapsed.TabIndex = 3;
            this.lblTimeElapsed.Text = "Time Elapsed: ";
            // 
            // lblTimeElapsedVal
            // 
            this.lblTimeElapsedVal.AutoSize = true;
            this.lblTimeElapsedVal.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblTimeElapsedVal.Location = new System.Drawing.Point(99, 5);
            this.lblTimeElapsedVal.Name = "lblTimeElapsedVal";
            this.lblTimeElapsedVal.Size = new System.Drawing.Size(55, 15);
            this.lblTimeElapsedVal.TabIndex = 55;
            this.lblTimeElapsedVal.Text = "00:00:15";
            // 
            // bufferedPanel1
            // 
            this.bufferedPanel1.Controls.Add(this.lblBWUsage);
            this.bufferedPanel1.Controls.Add(this.sliderBandwidth);
            this.bufferedPanel1.Controls.Add(this.lbl_BWPercentage);
            this.bufferedPanel1.Controls.Add(this.pic_BWHelp);
            this.bufferedPanel1.Controls.Add(this.pic_AutoPauseHelp);
            this.bufferedPanel1.Location = new System.Drawing.Point(3, 117);
            this.bufferedPanel1.Name = "bufferedPanel1";
            this.bufferedPanel1.Size = new System.Drawing.Size(426, 39);
            this.bufferedPanel1.TabIndex = 53;
            // 
            // lblBWUsage
            // 
            this.lblBWUsage.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblBWUsage.Location = new System.Drawing.Point(1, 5);
            this.lblBWUsage.Margin = new System.Windows.Forms.Padding(1, 5, 0, 0);
            this.lblBWUsage.MinimumSize = new System.Drawing.Size(108, 0);
            this.lblBWUsage.Name = "lblBWUsage";
            this.lblBWUsage.Size = new System.Drawing.Size(108, 31);
            this.lblBWUsage.TabIndex = 54;
            this.lblBWUsage.Text = "Bandwidth Usage:";
            this.lblBWUsage.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // sliderBandwidth
            // 
            this.sliderBandwidth.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.sliderBandwidth.BackColor = System.Drawing.Color.White;
            this.sliderBandwidth.Location = new System.Drawing.Point(109, 3);
            this.sliderBandwidth.Margin = new System.Windows.Forms.Padding(0, 3, 0, 3);
            this.sliderBandwidth.Maximum = 100;
            this.sliderBandwidth.Minimum = 1;
            this.sliderBandwidth.MinimumSize = new System.Drawing.Size(0, 21);
            this.sliderBandwidth.Name = "sliderBandwidth";
            this.sliderBandwidth.Size = new System.Drawing.Size(221, 30);
            this.sliderBandwidth.TabIndex = 56;
            this.sliderBandwidth.TickStyle = System.Windows.Forms.TickStyle.None;
            this.sliderBandwidth.Value = 100;
            this.sliderBandwidth.Scroll += new System.EventHandler(this.sliderBandwidth_Scroll);
            this.sliderBandwidth.ValueChanged += new System.EventHandler(this.sliderBandwidth_ValueChanged);
            // 
            // lbl_BWPercentage
            // 
            this.lbl_BWPercentage.AutoSize = true;
            this.lbl_BWPercentage.Location = new System.Drawing.Point(330, 5);
            this.lbl_BWPercentage.Margin = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.lbl_BWPercentage.Name = "lbl_BWPercentage";
            this.lbl_BWPercentage.Size = new System.Drawing.Size(39, 15);
            this.lbl_BWPercentage.TabIndex = 55;
            this.lbl_BWPercentage.Text = "100%";
            // 
            // pic_BWHelp
            // 
            this.pic_BWHelp.Image = global::BackupTray.Properties.Resources.ide_help12_1;
            this.pic_BWHelp.Location = new System.Drawing.Point(372, 7);
            this.pic_BWHelp.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
            this.pic_BWHelp.Name = "pic_BWHelp";
            this.pic_BWHelp.Size = new System.Drawing.Size(12, 12);
            this.pic_BWHelp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pic_BWHelp.TabIndex = 58;
            this.pic_BWHelp.TabStop = false;
            this.pic_BWHelp.Click += new System.EventHandler(this.pic_BWHelp_Click);
            // 
            // pic_AutoPauseHelp
            // 
            this.pic_AutoPauseHelp.Image = global::BackupTray.Properties.Resources.ide_ico_alert12;
            this.pic_AutoPauseHelp.Location = new System.Drawing.Point(390, 7);
            this.pic_AutoPauseHelp.Margin = new System.Windows.Forms.Padding(3, 7, 3, 3);
            this.pic_AutoPauseHelp.Name = "pic_AutoPauseHelp";
            this.pic_AutoPauseHelp.Size = new System.Drawing.Size(12, 12);
            this.pic_AutoPauseHelp.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pic_AutoPauseHelp.TabIndex = 59;
            this.pic_AutoPauseHelp.TabStop = false;
            this.pic_AutoPauseHelp.Visible = false;
            this.pic_AutoPauseHelp.Click += new System.EventHandler(this.pic_AutoPauseHelp_Click);
            // 
            // lblProgressText
            // 
            this.lblProgressText.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblProgressText.Location = new System.Drawing.Point(53, 130);
            this.lblProgressText.Name = "lblProgressText";
            this.lblProgressText.Size = new System.Drawing.Size(301, 17);
            this.lblProgressText.TabIndex = 14;
            this.lblProgressText.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // bufPanel_PauseStop
            // 
            this.bufPanel_PauseStop.BackColor = System.Drawing.Color.Transparent;
            this.bufPanel_PauseStop.Controls.Add(this.customButton2);
            this.bufPanel_PauseStop.Controls.Add(this.customButton1);
            this.bufPanel_PauseStop.Location = new System.Drawing.Point(288, 62);
            this.bufPanel_PauseStop.Name = "bufPanel_PauseStop";
            this.bufPanel_PauseStop.Size = new System.Drawing.Size(130, 28);
            this.bufPanel_PauseStop.TabIndex = 13;
            // 
            // customButton2
            // 
            this.customButton2.BackColor = System.Drawing.Color.Transparent;
            this.customButton2.BorderThicknes = 1;
            this.customButton2.CornerRadius.All = 0;
            this.customButton2.CornerRadius.BottomLeft = 0;
            this.customButton2.CornerRadius.BottomRight = 0;
            this.customButton2.CornerRadius.TopLeft = 0;
            this.customButton2.CornerRadius.TopRight = 0;
            this.customButton2.CustomStyle.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
            this.customButton2.CustomStyle.ClickBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(73)))), ((int)(((byte)(122)))));
            this.customButton2.CustomStyle.ClickColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(214)))), ((int)(((byte)(244)))));
            this.customButton2.CustomStyle.Color1 = System.Drawing.Color.Empty;
            this.customButton2.CustomStyle.Color2 = System.Drawing.Color.Empty;
            this.customButton2.CustomStyle.EndPoint1 = 0;
            this.customButton2.CustomStyle.EndPoint2 = 0;
            this.customButton2.CustomStyle.HasMultiColor = false;
            this.customButton2.CustomStyle.MouseHoverBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(73)))), ((int)(((byte)(122)))));
            this.customButton2.CustomStyle.MouseHoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(241)))), ((int)(((byte)(255)))));
            this.customButton2.CustomStyle.NormalColor = System.Drawing.Color.White;
            this.customButton2.CustomStyle.SelectionColor = System.Drawing.Color.White;
            this.customButton2.FlatAppearance.BorderSize = 0;
            this.customButton2.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.customButton2.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.customButton2.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.customButton2.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
            this.customButton2.ImageStyle.ImageSize = new System.Drawing.Size(0, 0);
            this.customButton2.ImageStyle.Padding = new System.Windows.Forms.Padding(0);
            this.customButton2.ImageStyle.ShowImage = false;
            this.customButton2.Location = new System.Drawing.Point(67, 3);
            this.customButton2.Name = "customButton2";
            this.customButton2.Size = new System.Drawing.Size(60, 23);
            this.customButton2.TabIndex = 60;
            this.customButton2.Text = "Stop";
            this.customButton2.UseVisualStyleBackColor = false;
            this.customButton2.Click += new System.EventHandler(this.pictBkpstop_Click);
            this.customButton2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictBkpstop_MouseDown);
            this.customButton2.MouseLeave += new System.EventHandler(this.pictBkpstop_MouseLeave);
            this.customButton2.MouseHover += new System.EventHandler(this.pictBkpstop_MouseHover);
            this.customButton2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pictBkpstop_MouseUp);
            // 
            // customButton1
            // 
            this.customButton1.BackColor = System.Drawing.Color.Transparent;
            this.customButton1.BorderThicknes = 1;
            this.customButton1.CornerRadius.All = 0;
            this.customButton1.CornerRadius.BottomLeft = 0;
            this.customButton1.CornerRadius.BottomRight = 0;
            this.customButton1.CornerRadius.TopLeft = 0;
            this.customButton1.CornerRadius.TopRight = 0;
            this.customButton1.CustomStyle.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
            this.customButton1.CustomStyle.ClickBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(73)))), ((int)(((byte)(122)))));
            this.customButton1.CustomStyle.ClickColor = System.Drawing.Color.FromArgb(((int)(((byte)(169)))), ((int)(((byte)(214)))), ((int)(((byte)(244)))));
            this.customButton1.CustomStyle.Color1 = System.Drawing.Color.Empty;
            this.customButton1.CustomStyle.Color2 = System.Drawing.Color.Empty;
            this.customButton1.CustomStyle.EndPoint1 = 0;
            this.customButton1.CustomStyle.EndPoint2 = 0;
            this.customButton1.CustomStyle.HasMultiColor = false;
            this.customButton1.CustomStyle.MouseHoverBorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(73)))), ((int)(((byte)(122)))));
            this.customButton1.CustomStyle.MouseHoverColor = System.Drawing.Color.FromArgb(((int)(((byte)(220)))), ((int)(((byte)(241)))), ((int)(((byte)(255)))));
            this.customButton1.CustomStyle.NormalColor = System.Drawing.Color.White;
            this.customButton1.CustomStyle.SelectionColor = System.Drawing.Color.White;
            this.customButton1.FlatAppearance.BorderSize = 0;
            this.customButton1.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.customButton1.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.customButton1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.customButton1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(113)))), ((int)(((byte)(188)))));
            this.customButton1.ImageStyle.ImageSize = new System.Drawing.Size(0, 0);
            this.customButton1.ImageStyle.Padding = new System.Windows.Forms.Padding(0);
            this.customButton1.ImageStyle.ShowImage = false;
            this.customButton1.Location = new System.Drawing.Point(3, 3);
            this.customButton1.Name = "customButton1";
            this.customButton1.Size = new System.Drawing.Size(60, 23);
            this.customButton1.TabIndex = 59;
            this.customButton1.Text = "Pause";
            this.customButton1.UseVisualStyleBackColor = false;
            this.customButton1.Click += new System.EventHandler(this.pictBkpPauseRes_Click);
            // 
            // progressBarBkp
            // 
            this.progressBarBkp.BackColor = System.Drawing.Color.Transparent;
            this.progressBarBkp.BackgroundColor = System.Drawing.Color.White;
            this.progressBarBkp.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.progressBarBkp.Location = new System.Drawing.Point(53, 68);
            this.progressBarBkp.Name = "progressBarBkp";
            this.progressBarBkp.ProgressTextLocation = new System.Drawing.Point(0, 0);
            this.progressBarBkp.RedEnd = false;
            this.progressBarBkp.Size = new System.Drawing.Size(233, 19);
            this.progressBarBkp.TabIndex = 10;
            // 
            // lblProgPerc
            // 
            this.lblProgPerc.AutoSize = true;
            this.lblProgPerc.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblProgPerc.Location = new System.Drawing.Point(15, 70);
            this.lblProgPerc.Name = "lblProgPerc";
            this.lblProgPerc.Size = new System.Drawing.Size(30, 16);
            this.lblProgPerc.TabIndex = 2;
            this.lblProgPerc.Text = "0 %";
            this.lblProgPerc.Visible = false;
            // 
            // lblFilePath
            // 
            this.lblFilePath.BackColor = System.Drawing.Color.Transparent;
            this.lblFilePath.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFilePath.Location = new System.Drawing.Point(19, 7);
            this.lblFilePath.Name = "lblFilePath";
            this.lblFilePath.Size = new System.Drawing.Size(394, 45);
            this.lblFilePath.TabIndex = 1;
            // 
            // lblUserName_frmBkpProgress
            // 
            this.lblUserName_frmBkpProgress.AutoSize = true;
            this.lblUserName_frmBkpProgress.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblUserName_frmBkpProgress.Location = new System.Drawing.Point(304, 14);
            this.lblUserName_frmBkpProgress.Name = "lblUserName_frmBkpProgress";
            this.lblUserName_frmBkpProgress.Size = new System.Drawing.Size(65, 15);
            this.lblUserName_frmBkpProgress.TabIndex = 54;
            this.lblUserName_frmBkpProgress.Text = "username";
            this.lblUserName_frmBkpProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lblUserName_frmBkpProgress.Visible = false;
            // 
            // lblBkpRestProg
            // 
            this.lblBkpRestProg.AutoSize = true;
            this.lblBkpRestProg.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblBkpRestProg.Location = new System.Drawing.Point(39, 14);
            this.lblBkpRestProg.Name = "lblBkpRestProg";
            this.lblBkpRestProg.Size = new System.Drawing.Size(147, 15);
            this.lblBkpRestProg.TabIndex = 0;
            this.lblBkpRestProg.Text = "BriveDor - Backup progress";
            // 
            // timer_BkpProgress
            // 
            this.timer_BkpProgress.Interval = 1000;
            this.timer_BkpProgress.Tick += new System.EventHandler(this.timer_BkpProgress_Tick);
            // 
            // toolTips
            // 
            this.toolTips.ShowAlways = true;
            // 
            // pnlSyncProgress
            // 
            this.pnlSyncProgress.BackColor = System.Drawing.Color.Transparent;
            this.pnlSyncProgress.Controls.Add(this.pic_SyncPause);
            this.pnlSyncProgress.Controls.Add(this.lblSyncProgress);
            this.pnlSyncProgress.Controls.Add(this.lblSyncStatus);
            this.pnlSyncProgress.Location = new System.Drawing.Point(4, 247);
            this.pnlSyncProgress.Name = "pnlSyncProgress";
            this.pnlSyncProgress.Size = new System.Drawing.Size(432, 78);
            this.pnlSyncProgress.TabIndex = 31;
            this.pnlSyncProgress.Paint += new System.Windows.Forms.PaintEventHandler(this.pnlSyncProgress_Paint);
            this.pnlSyncProgress.MouseHover += new System.EventHandler(this.Panels_MouseHover);
            // 
            // pic_SyncPause
            // 
            this.pic_SyncPause.Image = global::BackupTray.Properties.Resources.ide_main_ico_pause;
            this.pic_SyncPause.Location = new System.Drawing.Point(96, 22);
            this.pic_SyncPause.Name = "pic_SyncPause";
            this.pic_SyncPause.Size = new System.Drawing.Size(18, 18);
            this.pic_SyncPause.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pic_SyncPause.TabIndex = 14;
            this.pic_SyncPause.TabStop = false;
            this.pic_SyncPause.Click += new System.EventHandler(this.pic_SyncPause_Click);
            this.pic_SyncPause.MouseHover += new System.EventHandler(this.pic_SyncPause_MouseHover);
            // 
            // lblSyncProgress
            // 
            this.lblSyncProgress.AutoSize = true;
            this.lblSyncProgress.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblSyncProgress.Location = new System.Drawing.Point(13, 47);
            this.lblSyncProgress.Name = "lblSyncProgress";
            this.lblSyncProgress.Size = new System.Drawing.Size(124, 15);
            this.lblSyncProgress.TabIndex = 4;
            this.lblSyncProgress.Text = "All files are up to date";
            // 
            // lblSyncStatus
            // 
            this.lblSyncStatus.AutoSize = true;
            this.lblSyncStatus.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lblSyncStatus.Location = new System.Drawing.Point(13, 24);
            this.lblSyncStatus.Name = "lblSyncStatus";
            this.lblSyncStatus.Size = new System.Drawing.Size(74, 15);
            this.lblSyncStatus.TabIndex = 1;
            this.lblSyncStatus.Text = "Sync status";
            // 
            // pictBkpHide
            // 
            this.pictBkpHide.BackColor = System.Drawing.Color.Transparent;
            this.pictBkpHide.Image = global::BackupTray.Properties.Resources.ide_pic_Close;
            this.pictBkpHide.Location = new System.Drawing.Point(422, 4);
            this.pictBkpHide.Name = "pictBkpHide";
            this.pictBkpHide.Size = new System.Drawing.Size(9, 10);
            this.pictBkpHide.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictBkpHide.TabIndex = 32;
            this.pictBkpHide.TabStop = false;
            this.pictBkpHide.Visible = false;
            this.pictBkpHide.Click += new System.EventHandler(this.pictBkpHide_Click);
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(234)))), ((int)(((byte)(241)))), ((int)(((byte)(247)))));
            this.panel1.Controls.Add(this.pictBoxLogo);
            this.panel1.Controls.Add(this.pictBkpHide);
            this.panel1.Controls.Add(this.lblBkpRestProg);
            this.panel1.Controls.Add(this.lblUserName_frmBkpProgress);
            this.panel1.Location = new System.Drawing.Point(1, 1);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(435, 46);
            this.panel1.TabIndex = 33;
            this.panel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panel1_MouseDown);
            // 
            // pictBoxLogo
            // 
            this.pictBoxLogo.Image = global::BackupTray.Properties.Resources.popup_screen_logo1;
            this.pictBoxLogo.Location = new System.Drawing.Point(7, 4);
            this.pictBoxLogo.Name = "pictBoxLogo";
            this.pictBoxLogo.Size = new System.Drawing.Size(32, 39);
            this.pictBoxLogo.TabIndex = 55;
            this.pictBoxLogo.TabStop = false;
            // 
            // frmbkpProgress
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(439, 331);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.pnlSyncProgress);
            this.Controls.Add(this.panelBackupProg);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ShowIcon = false;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmbkpProgress";
            this.ShowInTaskbar = false;
            this.Text = "BriveDor";
            this.Load += new System.EventHandler(this.frmbkpProgress_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmbkpProgress_FormClosing);
            this.VisibleChanged += new System.EventHandler(this.frmbkpProgress_VisibleChanged);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.frmbkpProgress_MouseDown);
            this.panelBackupProg.ResumeLayout(false);
            this.panelBackupProg.PerformLayout();
            this.flowSchBkpTimeEstimated.ResumeLayout(false);
            this.flowSchBkpTimeEstimated.PerformLayout();
            this.flowSchBkpTimeElapsed.ResumeLayout(false);
            this.flowSchBkpTimeElapsed.PerformLayout();
            this.bufferedPanel1.ResumeLayout(false);
            this.bufferedPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.sliderBandwidth)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pic_BWHelp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pic_AutoPauseHelp)).EndInit();
            this.bufPanel_PauseStop.ResumeLayout(false);
            this.pnlSyncProgress.ResumeLayout(false);
            this.pnlSyncProgress.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pic_SyncPause)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictBkpHide)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictBoxLogo)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panelBackupProg;
        private System.Windows.Forms.Label lblUserName_frmBkpProgress;
        private System.Windows.Forms.Label lblTimeLeft;
        private System.Windows.Forms.Label lblTimeElapsed;
        private System.Windows.Forms.Label lblProgPerc;
        private System.Windows.Forms.Label lblFilePath;
        private System.Windows.Forms.Label lblBkpRestProg;
        private System.Windows.Forms.Label lblProgressText;
        private UserControls.BufferedPanel bufPanel_PauseStop;
        private UserControls.ProgressBar progressBarBkp;
        private System.Windows.Forms.Timer timer_BkpProgress;
        private System.Windows.Forms.ToolTip toolTips;
        private System.Windows.Forms.Panel pnlSyncProgress;
        private System.Windows.Forms.Label lblSyncProgress;
        private System.Windows.Forms.Label lblSyncStatus;
        private System.Windows.Forms.PictureBox pictBkpHide;
        private System.Windows.Forms.PictureBox pic_SyncPause;
        private UserControls.BufferedFlowLayoutPanel bufferedPanel1;
        private System.Windows.Forms.Label lbl_BWPercentage;
        private System.Windows.Forms.Label lblBWUsage;
        private System.Windows.Forms.TrackBar sliderBandwidth;
        private System.Windows.Forms.PictureBox pic_AutoPauseHelp;
        private System.Windows.Forms.PictureBox pic_BWHelp;
        private System.Windows.Forms.Label lblTimeLeftVal;
        private System.Windows.Forms.Label lblTimeElapsedVal;
        private System.Windows.Forms.FlowLayoutPanel flowSchBkpTimeEstimated;
        private System.Windows.Forms.FlowLayoutPanel flowSchBkpTimeElapsed;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.PictureBox pictBoxLogo;
        private UserControls.CustomButton customButton1;
        private UserControls.CustomButton customButton2;
    }
}
#pragma warning restore CS1591
