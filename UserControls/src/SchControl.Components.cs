using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using IDComponent.AppResource;
using IDComponent.Utility;
using UserControls.Custom;

namespace UserControls
{
    /// <summary>
    /// Constructor, controls and layout of the schedule panel (the designer part).
    /// </summary>
    public partial class SchControl : UserControl
    {
        private System.ComponentModel.IContainer components;
        private BufferedPanel MainHeader;
        private Panel pnl_BackupsetName;
        private Label lbl_Backupsetname_schctrl;
        private Label lbl_BkpsetType_schctrl;
        private ComboBox cmbbox_Backupsetname;
        private Panel panelSch6;
        public ListView Sch_list_lv;
        private ContextMenuStrip Menu_ManageSchList;
        private ToolStripMenuItem mnu_Stop;
        private ToolStripMenuItem mnu_Delete;
        private ToolStripMenuItem mnu_Refresh;
        private Panel pnl_SchOperations_schctrl;
        private Label lbl_SchStop_schctrl;
        private Label lbl_SchDelete_schctrl;
        private BufferedFlowLayoutPanel flowLayoutPanel1;
        private Panel panelSch1;
        private Panel panel4;
        private CustomLabel hourLabel;
        private CustomLabel minLabel;
        private CustomLabel meridienLabel;
        private Button upButton;
        private Button downButton;
        private Button keypressBtn;
        private Button dummyKeypressBtn;
        private PictureBox pictureBox1_ToHide;
        private PictureBox pictJobTimeDis;
        private DateTimePicker DTPicker;
        private Label label1;
        private BufferedFlowLayoutPanel flowPnlDays;
        private CheckBox chkDaily_schctrl;
        private Panel Panel_DaysCheckBox;
        private CheckBox ChkBox_Sunday_schctrl;
        private CheckBox ChkBox_Monday_schctrl;
        private CheckBox ChkBox_Tuesday_schctrl;
        private CheckBox ChkBox_Wednesday_schctrl;
        private CheckBox ChkBox_Thursday_schctrl;
        private CheckBox ChkBox_Friday_schctrl;
        private CheckBox ChkBox_Saturday_schctrl;
        private CheckBox chkImmediate_schctrl;
        private CheckBox optHourly_schctrl;
        private CheckBox optMonthly;
        private DateTimePicker DTPMonthly;
        private PictureBox pictSchFreqDis;
        private BufferedFlowLayoutPanel panelSch3_schctrl;
        private CheckBox chkCutoffTime_schctrl;
        private DateTimePicker DTPCutoffTime;
        private PictureBox pictCutOffDis;
        private BufferedFlowLayoutPanel pnlEmailNotification;
        private CheckBox ChkEmailNotification_schctrl;
        private TextBox txtEmailNotification;
        private RadioButton rbnNotifyAlways_schctrl;
        private RadioButton rbnNotifyFailure_schctrl;
        private PictureBox pictEmailDis;
        private Panel panelSch5_schctrl;
        private CheckBox chkdesktop_schctrl;
        private PictureBox pictDeskNotiDis;
        private CheckBox chkMissedBackup_schctrl;
        private PictureBox pictMissedSchDis;
        private BufferedFlowLayoutPanel flowLayoutPanel4;
        private CustomButton cstbtnSaveChanges;
        private BufferedFlowLayoutPanel bufferedFlowLayoutPanel1;
        private LinkLabel lbl_ManageAllSch_schctrl;
        private ToolTip schToolTip;

        /// <summary>
        /// Schedule panel of one backup set (or, with showListView, of every scheduled set) of the
        /// user in globalOp. appId is the calling program's id; the schedule is read on creation.
        /// </summary>
        public SchControl(SchGlobalOperation globalOp, string appId, string backupsetName, bool showListView)
        {
            m_GlobalOp = globalOp;
            AppID = appId;
            IBCOMMON = Res("IBCOMMON", IBCOMMON);
            IBWINIDRIVEINI = Res("IBWINIDRIVEINI", IBWINIDRIVEINI);
            IBWINSERVERINI = Res("IBWINSERVERINI", IBWINSERVERINI);
            ELMERAIDRIVE = Res("ELMERAIDRIVE", ELMERAIDRIVE);
            SCHDATAFILE = Res("schDataFile", SCHDATAFILE);
            SCH_TERM_FILE = Res("scheduletermfile", SCH_TERM_FILE);
            SCH_RESTORE_TERM_FILE = Res("schedulerestoretermfile", SCH_RESTORE_TERM_FILE);
            _currentBkpSet = CurrentBackupsetName = backupsetName;
            _showlistview = showListView;

            InitializeComponent();
            CheckTimeFormat();
            SetTime(m_SchPresenter.RecommendedTimeDefault());
            txtEmailNotification_Leave(null, null);

            string noSchedule = string.Empty;
            new Util(m_GlobalOp.sAppPath, m_GlobalOp.sEXEPath).ReadUserProfile(m_GlobalOp.sAppPath + "\\" + IBCOMMON + "\\" + m_GlobalOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "NoSchedule", ref noSchedule);
            m_NoSchFlag = noSchedule == "1";
            ReadSchData(false, true);
            LoadPreference();
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            schToolTip = new ToolTip(components);
            Font font = new Font(strFontName, 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            SuspendLayout();

            // header with the backup set name
            MainHeader = new BufferedPanel { Name = "MainHeader", Size = new Size(650, 45), BackColor = Color.FromArgb(234, 241, 247) };
            pnl_BackupsetName = new Panel { Name = "pnl_BackupsetName", Size = new Size(300, 26), Visible = false };
            lbl_BkpsetType_schctrl = new Label { Name = "lbl_BkpsetType_schctrl", Text = "Backup set", AutoSize = true, Location = new Point(0, 5), Font = font };
            lbl_Backupsetname_schctrl = new Label { Name = "lbl_Backupsetname_schctrl", AutoSize = true, Location = new Point(80, 5), Font = font };
            cmbbox_Backupsetname = new ComboBox { Name = "cmbbox_Backupsetname", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(80, 2), Width = 200, Visible = false };
            pnl_BackupsetName.Controls.AddRange(new Control[] { lbl_BkpsetType_schctrl, lbl_Backupsetname_schctrl, cmbbox_Backupsetname });
            MainHeader.Controls.Add(pnl_BackupsetName);

            // list of scheduled sets
            panelSch6 = new Panel { Name = "panelSch6", Size = new Size(650, 120), Visible = false };
            Sch_list_lv = new ListView { Name = "Sch_list_lv", View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false, Dock = DockStyle.Fill };
            Sch_list_lv.Columns.Add("Next schedule", 160);
            Sch_list_lv.Columns.Add("Status", 100);
            Sch_list_lv.Columns.Add("User", 150);
            Sch_list_lv.Columns.Add("Backup set", 200);
            Menu_ManageSchList = new ContextMenuStrip(components) { Name = "Menu_ManageSchList" };
            mnu_Stop = new ToolStripMenuItem("Stop") { Name = "mnu_Stop" };
            mnu_Delete = new ToolStripMenuItem("Delete") { Name = "mnu_Delete" };
            mnu_Refresh = new ToolStripMenuItem("Refresh") { Name = "mnu_Refresh" };
            Menu_ManageSchList.Items.AddRange(new ToolStripItem[] { mnu_Stop, mnu_Delete, mnu_Refresh });
            Sch_list_lv.ContextMenuStrip = Menu_ManageSchList;
            panelSch6.Controls.Add(Sch_list_lv);
            pnl_SchOperations_schctrl = new Panel { Name = "pnl_SchOperations_schctrl", Size = new Size(160, 22), Visible = false };
            lbl_SchStop_schctrl = new Label { Name = "lbl_SchStop_schctrl", Text = "Stop", AutoSize = true, Location = new Point(0, 3), Visible = false, Cursor = Cursors.Hand };
            lbl_SchDelete_schctrl = new Label { Name = "lbl_SchDelete_schctrl", Text = "Delete", AutoSize = true, Location = new Point(70, 3), Visible = false, Cursor = Cursors.Hand };
            pnl_SchOperations_schctrl.Controls.AddRange(new Control[] { lbl_SchStop_schctrl, lbl_SchDelete_schctrl });

            flowLayoutPanel1 = new BufferedFlowLayoutPanel { Name = "flowLayoutPanel1", FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Size = new Size(650, 520) };

            // time of day
            panelSch1 = new Panel { Name = "panelSch1", Size = new Size(640, 40) };
            panel4 = new Panel { Name = "panel4", Location = new Point(150, 5), Size = new Size(170, 30), BackColor = Color.White };
            hourLabel = new CustomLabel { Name = "hourTextBox", Text = "08", Location = new Point(5, 5), Size = new Size(24, 20), TextAlign = ContentAlignment.MiddleCenter, Font = font };
            minLabel = new CustomLabel { Name = "minTextBox", Text = "00", Location = new Point(35, 5), Size = new Size(24, 20), TextAlign = ContentAlignment.MiddleCenter, Font = font };
            meridienLabel = new CustomLabel { Name = "meridienTextBox", Text = "PM", Location = new Point(65, 5), Size = new Size(28, 20), TextAlign = ContentAlignment.MiddleCenter, Font = font };
            upButton = new Button { Name = "upButton", Location = new Point(100, 0), Size = new Size(20, 15), FlatStyle = FlatStyle.Flat, Image = Properties.Resources.set_time_up_arrow_normal };
            downButton = new Button { Name = "downButton", Location = new Point(100, 15), Size = new Size(20, 15), FlatStyle = FlatStyle.Flat, Image = Properties.Resources.set_time_down_arrow_normal };
            keypressBtn = new Button { Name = "keypressBtn", Location = new Point(125, 5), Size = new Size(1, 1) };
            dummyKeypressBtn = new Button { Name = "dummyKeypressBtn", Location = new Point(127, 5), Size = new Size(1, 1) };
            pictureBox1_ToHide = new PictureBox { Name = "pictureBox1_ToHide", Location = new Point(130, 5), Size = new Size(30, 20) };
            panel4.Controls.AddRange(new Control[] { hourLabel, minLabel, meridienLabel, upButton, downButton, keypressBtn, dummyKeypressBtn, pictureBox1_ToHide });
            DTPicker = new DateTimePicker { Name = "DTPicker", Format = DateTimePickerFormat.Time, ShowUpDown = true, Location = new Point(330, 8), Width = 100, Visible = false };
            pictJobTimeDis = NewLockIcon("pictJobTimeDis", new Point(330, 10));
            label1 = new Label { Name = "label1", Text = "Start time", AutoSize = true, Location = new Point(5, 12), Font = font };
            panelSch1.Controls.AddRange(new Control[] { label1, panel4, DTPicker, pictJobTimeDis });

            // days
            flowPnlDays = new BufferedFlowLayoutPanel { Name = "flowPnlDays", Size = new Size(640, 70), WrapContents = true };
            chkDaily_schctrl = new CheckBox { Name = "chkDaily_schctrl", Text = "Daily", AutoSize = true, Font = font };
            Panel_DaysCheckBox = new Panel { Name = "Panel_DaysCheckBox", Size = new Size(560, 24) };
            string[] days = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
            CheckBox[] dayBoxes = new CheckBox[7];
            for (int i = 0; i < 7; i++)
            {
                dayBoxes[i] = new CheckBox { Text = days[i], AutoSize = true, Location = new Point(i * 78, 2), Font = font };
                dayBoxes[i].CheckedChanged += ChkBoxWeeks_CheckedChanged;
                dayBoxes[i].Click += ScheduleOption_Click;
            }
            ChkBox_Sunday_schctrl = dayBoxes[0]; ChkBox_Sunday_schctrl.Name = "ChkBox_Sunday_schctrl";
            ChkBox_Monday_schctrl = dayBoxes[1]; ChkBox_Monday_schctrl.Name = "ChkBox_Monday_schctrl";
            ChkBox_Tuesday_schctrl = dayBoxes[2]; ChkBox_Tuesday_schctrl.Name = "ChkBox_Tuesday_schctrl";
            ChkBox_Wednesday_schctrl = dayBoxes[3]; ChkBox_Wednesday_schctrl.Name = "ChkBox_Wednesday_schctrl";
            ChkBox_Thursday_schctrl = dayBoxes[4]; ChkBox_Thursday_schctrl.Name = "ChkBox_Thursday_schctrl";
            ChkBox_Friday_schctrl = dayBoxes[5]; ChkBox_Friday_schctrl.Name = "ChkBox_Friday_schctrl";
            ChkBox_Saturday_schctrl = dayBoxes[6]; ChkBox_Saturday_schctrl.Name = "ChkBox_Saturday_schctrl";
            Panel_DaysCheckBox.Controls.AddRange(dayBoxes);
            chkImmediate_schctrl = new CheckBox { Name = "chkImmediate_schctrl", Text = "Immediate", AutoSize = true, Font = font };
            optHourly_schctrl = new CheckBox { Name = "optHourly_schctrl", Text = "Hourly", AutoSize = true, Font = font };
            optMonthly = new CheckBox { Name = "optMonthly", Text = "Monthly on", AutoSize = true, Font = font };
            DTPMonthly = new DateTimePicker { Name = "DTPMonthly", Format = DateTimePickerFormat.Short, Width = 110 };
            pictSchFreqDis = NewLockIcon("pictSchFreqDis", Point.Empty);
            flowPnlDays.Controls.AddRange(new Control[] { chkDaily_schctrl, Panel_DaysCheckBox, chkImmediate_schctrl, optHourly_schctrl, optMonthly, DTPMonthly, pictSchFreqDis });

            // cut-off time
            panelSch3_schctrl = new BufferedFlowLayoutPanel { Name = "panelSch3_schctrl", Size = new Size(640, 34) };
            chkCutoffTime_schctrl = new CheckBox { Name = "chkCutoffTime_schctrl", Text = "Stop the backup at", AutoSize = true, Font = font };
            DTPCutoffTime = new DateTimePicker { Name = "DTPCutoffTime", Format = DateTimePickerFormat.Time, ShowUpDown = true, Width = 100, Enabled = false };
            pictCutOffDis = NewLockIcon("pictCutOffDis", Point.Empty);
            panelSch3_schctrl.Controls.AddRange(new Control[] { chkCutoffTime_schctrl, DTPCutoffTime, pictCutOffDis });

            // e-mail notification
            pnlEmailNotification = new BufferedFlowLayoutPanel { Name = "pnlEmailNotification", Size = new Size(640, 64), WrapContents = true };
            ChkEmailNotification_schctrl = new CheckBox { Name = "ChkEmailNotification_schctrl", Text = "E-mail me", AutoSize = true, Font = font };
            txtEmailNotification = new TextBox { Name = "txtEmailNotification", Width = 330, Enabled = false, Font = font };
            rbnNotifyAlways_schctrl = new RadioButton { Name = "rbnNotifyAlways_schctrl", Text = "Always", AutoSize = true, Enabled = false, Font = font };
            rbnNotifyFailure_schctrl = new RadioButton { Name = "rbnNotifyFailure_schctrl", Text = "On failure", AutoSize = true, Enabled = false, Font = font };
            pictEmailDis = NewLockIcon("pictEmailDis", Point.Empty);
            pnlEmailNotification.Controls.AddRange(new Control[] { ChkEmailNotification_schctrl, txtEmailNotification, rbnNotifyAlways_schctrl, rbnNotifyFailure_schctrl, pictEmailDis });

            // desktop notification and missed runs
            panelSch5_schctrl = new Panel { Name = "panelSch5_schctrl", Size = new Size(640, 56) };
            chkdesktop_schctrl = new CheckBox { Name = "chkdesktop_schctrl", Text = "Notify me on the desktop", AutoSize = true, Location = new Point(0, 3), Font = font };
            pictDeskNotiDis = NewLockIcon("pictDeskNotiDis", new Point(300, 3));
            chkMissedBackup_schctrl = new CheckBox { Name = "chkMissedBackup_schctrl", Text = "Run a missed scheduled backup as soon as possible", AutoSize = true, Location = new Point(0, 29), Font = font };
            pictMissedSchDis = NewLockIcon("pictMissedSchDis", new Point(400, 29));
            panelSch5_schctrl.Controls.AddRange(new Control[] { chkdesktop_schctrl, pictDeskNotiDis, chkMissedBackup_schctrl, pictMissedSchDis });

            flowLayoutPanel4 = new BufferedFlowLayoutPanel { Name = "flowLayoutPanel4", Size = new Size(640, 40) };
            cstbtnSaveChanges = new CustomButton { Name = "cstbtnSaveChanges", Text = "Save changes", Size = new Size(120, 28), ForeColor = Color.FromArgb(0, 113, 188) };
            flowLayoutPanel4.Controls.Add(cstbtnSaveChanges);
            flowLayoutPanel1.Controls.AddRange(new Control[] { panelSch1, flowPnlDays, panelSch3_schctrl, pnlEmailNotification, panelSch5_schctrl, flowLayoutPanel4 });

            bufferedFlowLayoutPanel1 = new BufferedFlowLayoutPanel { Name = "bufferedFlowLayoutPanel1", Size = new Size(700, 35) };
            lbl_ManageAllSch_schctrl = new LinkLabel { Name = "lbl_ManageAllSch_schctrl", Text = "Manage all schedules", AutoSize = true };

            Name = "SchControl";
            BackColor = Color.White;
            Size = new Size(700, 640);
            Controls.AddRange(new Control[] { MainHeader, panelSch6, pnl_SchOperations_schctrl, flowLayoutPanel1, bufferedFlowLayoutPanel1, lbl_ManageAllSch_schctrl });

            // events
            chkImmediate_schctrl.Click += chkImmediate_Click;
            chkImmediate_schctrl.EnabledChanged += chkImmediate_schctrl_EnabledChanged;
            optHourly_schctrl.Click += ScheduleOption_Click;
            optHourly_schctrl.EnabledChanged += optHourly_schctrl_EnabledChanged;
            optMonthly.Click += ScheduleOption_Click;
            chkDaily_schctrl.Click += ScheduleOption_Click;
            flowPnlDays.EnabledChanged += flowPnlDays_EnabledChanged;
            flowPnlDays.MouseClick += flowPnlDays_MouseClick;
            chkCutoffTime_schctrl.Click += chkCutoffTime_Click;
            chkCutoffTime_schctrl.CheckedChanged += chkCutoffTime_CheckedChanged;
            chkCutoffTime_schctrl.EnabledChanged += chkCutoffTime_EnabledChanged;
            ChkEmailNotification_schctrl.Click += ChkEmailNotification_Click;
            ChkEmailNotification_schctrl.CheckedChanged += ChkEmailNotification_CheckedChanged;
            txtEmailNotification.Click += txtEmailNotification_Click;
            txtEmailNotification.Leave += txtEmailNotification_Leave;
            txtEmailNotification.TextChanged += SettingChanged;
            pnlEmailNotification.EnabledChanged += pnlEmailNotification_EnabledChanged;
            pnlEmailNotification.MouseClick += pnlEmailNotification_MouseClick;
            chkdesktop_schctrl.EnabledChanged += chkdesktop_schctrl_EnabledChanged;
            chkdesktop_schctrl.Click += SettingChanged;
            chkMissedBackup_schctrl.EnabledChanged += chkMissedBackup_schctrl_EnabledChanged;
            chkMissedBackup_schctrl.Click += SettingChanged;
            rbnNotifyAlways_schctrl.Click += SettingChanged;
            rbnNotifyFailure_schctrl.Click += SettingChanged;
            foreach (PictureBox lockIcon in new[] { pictJobTimeDis, pictSchFreqDis, pictCutOffDis, pictEmailDis, pictDeskNotiDis, pictMissedSchDis })
            {
                lockIcon.Click += LockIconsClickOrHover;
                lockIcon.MouseHover += LockIconsClickOrHover;
            }
            hourLabel.Click += HourLabel_Click;
            minLabel.Click += MinLabel_Click;
            meridienLabel.Click += MeridienLabel_Click;
            foreach (CustomLabel time in new[] { hourLabel, minLabel })
            {
                time.LostFocus += TimeLabel_LostFocus;
                time.PreviewKeyDown += TimeLabel_PreviewKeyDown;
                time.KeyUp += TimeLabel_KeyUp;
            }
            meridienLabel.PreviewKeyDown += MeridienTextBox_PreviewKeyDown;
            upButton.MouseDown += UpButton_MouseDown;
            upButton.MouseUp += UpButton_MouseUp;
            upButton.MouseHover += upButton_MouseHover;
            upButton.MouseLeave += upButton_MouseLeave;
            upButton.Enter += upButton_Enter;
            downButton.MouseDown += DownButton_MouseDown;
            downButton.MouseUp += DownButton_MouseUp;
            downButton.MouseHover += downButton_MouseHover;
            downButton.MouseLeave += downButton_MouseLeave;
            downButton.Enter += downButton_Enter;
            keypressBtn.KeyDown += ArrowKeyPressed;
            keypressBtn.KeyUp += Listview_SchControl_KeyUp;
            dummyKeypressBtn.KeyPress += DummyKeypressBtn_KeyPress;
            panel4.EnabledChanged += panel4_EnabledChanged;
            panel4.MouseEnter += panel4_MouseEnter;
            panel4.MouseClick += panel4_MouseClick;
            DTPicker.KeyPress += DTPicker_KeyPress;
            DTPicker.KeyUp += DTPicker_KeyUp;
            DTPicker.MouseUp += DTPicker_MouseUp;
            DTPicker.ValueChanged += DTPicker_ValueChanged;
            DTPMonthly.ValueChanged += SettingChanged;
            DTPCutoffTime.ValueChanged += SettingChanged;
            flowLayoutPanel1.MouseClick += flowLayoutPanel1_MouseClick;
            flowLayoutPanel1.Paint += OnPaint;
            panelSch3_schctrl.MouseClick += panelSch3_schctrl_MouseClick;
            panelSch5_schctrl.MouseClick += panelSch5_schctrl_MouseClick;
            flowLayoutPanel4.MouseClick += flowLayoutPanel4_MouseClick;
            bufferedFlowLayoutPanel1.MouseClick += bufferedFlowLayoutPanel2_MouseClick;
            cstbtnSaveChanges.Click += cstbtnSaveChanges_Click;
            Sch_list_lv.Click += Sch_list_lv_Click;
            Sch_list_lv.KeyUp += Listview_SchControl_KeyUp;
            Menu_ManageSchList.Opening += Menu_ManageSchList_Opening;
            mnu_Stop.Click += mnu_Stop_Click;
            mnu_Delete.Click += mnu_Delete_Click;
            mnu_Refresh.Click += mnu_Refresh_Click;
            lbl_SchStop_schctrl.Click += mnu_Stop_Click;
            lbl_SchDelete_schctrl.Click += mnu_Delete_Click;
            MainHeader.VisibleChanged += MainHeader_VisibleChanged;
            lbl_Backupsetname_schctrl.VisibleChanged += lbl_Backupsetname_schctrl_VisibleChanged;
            Load += SchControl_Load;
            Resize += SchControl_Resize;
            Paint += SchControl_Paint;
            ResumeLayout(false);
        }

        private static string Res(string key, string fallback)
        {
            string value = ResourceDictionary.Resources.GetResource(key);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        private static PictureBox NewLockIcon(string name, Point location)
        {
            return new PictureBox { Name = name, Location = location, Size = new Size(16, 16), SizeMode = PictureBoxSizeMode.Zoom, Image = Properties.Resources.lock_icon, Visible = false };
        }
    }
}
