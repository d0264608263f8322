/*
 * Shows a tray progress window for backup and restore jobs, with an elapsed-time clock, a
 * bandwidth slider, pause and stop buttons, and an optional sync status section. Callers push
 * AttributeDetails through UpdateProgressBar or Dummy50Progress. Those methods compute the bar
 * percentage, capture the caller's SynchronizationContext, and start a thread-pool timer paired
 * with a Stopwatch; the timer then posts the elapsed time back through that context. Pause, resume
 * and stop write flags into INI profile files through Util and raise PauseResUpdated. Sync pause
 * is handed to subscribers of SyncPauseUpdated. The ProgressType setter chooses which panels are
 * visible and docks the window at the bottom right of the primary screen.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using IDComponent.AppResource;
using IDComponent.Localization;
using IDComponent.Utility;
using UserControls;
using UserControls.Utility;
using Timer = System.Windows.Forms.Timer;

#pragma warning disable CS1591
namespace BackupTray
{
    public partial class frmbkpProgress : Form
    {
        /// <summary>
        /// Counter behind the indeterminate animation in timer_BkpProgress_Tick. It is static, so
        /// every instance of the form shares it. UpdateProgressBar resets it to 0 when real
        /// progress arrives, and the tick resets it when the bar reaches 100.
        /// </summary>
        private static double BACKUP_DUMMY_PROGRESS = 0.00;
        /// <summary>
        /// With HT_CAPTION, sending this non-client left-button-down message after ReleaseCapture
        /// makes Windows start a window move as if the caption bar were dragged. The MouseDown
        /// handlers use this so that clicks on the form and its panels drag the window.
        /// </summary>
        public const int WM_NCLBUTTONDOWN = 161;
        public const int HT_CAPTION = 2;
        /// <summary>
        /// Backup pause state. It is true while paused and blocks the elapsed clock from starting
        /// in UpdateProgressBar and Dummy50Progress. Only pictBkpPauseRes_Click and
        /// SetRestPauseStatus change it.
        /// </summary>
        public bool bPauseBkp;
        /// <summary>
        /// Built in the constructor from the resolved local paths. It serves every trace write and
        /// every profile read and write in this form, so all catch blocks depend on it.
        /// </summary>
        Util objUtil;
        /// <summary>
        /// Filled by reference from GetLocalandAppDataPath. LOCALPATH + IBCOMMON + "\\" is the base
        /// folder for all profile INI files used here, and a user name appended to it gives the
        /// per-user folder.
        /// </summary>
        private string LOCALPATH = string.Empty, FILEPATHNAME = string.Empty;
        /// <summary>
        /// Loaded from resource keys in the constructor. In most profile calls IBWINIDRIVEINI or
        /// IBWINSERVERINI is the INI file name and ELMERAIDRIVE is the section. AppID equal to "4"
        /// changes the title text in RerenderWindow.
        /// </summary>
        private string IBCOMMON = String.Empty, IBWINSERVERINI = String.Empty, IBWINIDRIVEINI = String.Empty, ELMERAIDRIVE = String.Empty, AppID = String.Empty;
        public delegate void SyncPause();
        /// <summary>
        /// Raised with no arguments when the sync pause icon is clicked. The form does not flip
        /// m_bIsSyncPaused itself, so the icon only changes when a subscriber assigns PauseSync.
        /// </summary>
        public event SyncPause SyncPauseUpdated;
        string strData;
        string SCH_TERM_FILE = string.Empty;
        string SCH_RESTORE_TERM_FILE = string.Empty;
        private string sOpName = "";
        /// <summary>
        /// Backing field for PauseSync. It is also read on Load and in the hover tooltip to choose
        /// the icon and the tip text.
        /// </summary>
        private bool m_bIsSyncPaused;
        private System.Resources.ResourceManager resourceManager = Properties.Resources.ResourceManager;
        /// <summary>
        /// Backing field for UserName. Stop and pause actions append this value to the profile base
        /// path to write the per-user PAUSEBACKUP flag.
        /// </summary>
        private string m_username = string.Empty;
        private ProgressType m_progressType;

        /// <summary>
        /// Sync pause state. The setter swaps the icon so that a paused sync shows the resume image
        /// and a running sync shows the pause image. It touches pic_SyncPause directly, so it must
        /// be assigned on the UI thread.
        /// </summary>
        public bool PauseSync
        {
            get => m_bIsSyncPaused;
            set
            {
                m_bIsSyncPaused = value;
                if (value)
                    pic_SyncPause.Image = Properties.Resources.ide_ico_resume_nor;
                else
                    pic_SyncPause.Image = Properties.Resources.ide_ico_pause_nor;
            }
        }
        /// <summary>
        /// Win32 imports used only by the two MouseDown handlers to start a native window drag.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        public static extern bool ReleaseCapture();

        /// <summary>
        /// Constructor frmbkpProgress
        /// </summary>
        public frmbkpProgress()
        {
            // Must run first, because the lines below and RerenderWindow read and position
            // designer-created controls.
            InitializeComponent();
            Icon = Properties.Resources.form_icon;
            Text = Util.ProductName;
            // Resource-derived file, section and ID names that later profile calls combine into
            // INI paths.
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            AppID = ResourceDictionary.Resources.GetResource("Id");
            SCH_TERM_FILE = ResourceDictionary.Resources.GetResource("scheduletermfile");
            SCH_RESTORE_TERM_FILE = ResourceDictionary.Resources.GetResource("schedulerestoretermfile");
            // The local and app-data paths are resolved before Util is created, because Util takes
            // them in its constructor.
            FileReadWrite objRead = new FileReadWrite();
            objRead.GetLocalandAppDataPath(ref LOCALPATH, ref FILEPATHNAME);
            objUtil = new Util(LOCALPATH, FILEPATHNAME);

            // Double buffering and these paint styles work with the custom OnPaintBackground and
            // the panel paint handler to limit flicker when labels and the bar update every
            // second.
            this.DoubleBuffered = true;
            this.SetStyle(ControlStyles.ResizeRedraw, true);
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint, true);
            // The user's language is applied to this thread before RerenderWindow, so the
            // localized control texts load in that culture.
            LocalizationResourceManager.Instance.ConfigureLocalizationLanguage();
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(LocalizationResourceManager.Instance.UserChosenLanguage);
            RerenderWindow();
            // A System.Timers.Timer raises Elapsed on a thread-pool thread every 1000 ms. For that
            // reason the handler writes the label through uiContext instead of touching it
            // directly.
            backupElapsed_Timer = new System.Timers.Timer();
            backupElapsed_Timer.Interval = 1000;
            backupElapsed_Timer.Elapsed += BackupElapsed_Timer_Elapsed;
            // The stopwatch measures only time since the clock was last started here. Time
            // reported earlier by the job is kept separately in StartMillisecond and added when
            // the display is built.
            backupElapsed_Stopwatch = new Stopwatch();
            backupElapsed_Stopwatch.Reset();
            StartMillisecond = 0;
        }
        /// <summary>
        /// Selects the layout. Backup-only, sync-only or both stacked panels decide the form
        /// height, and the window is then re-anchored 10 px from the bottom-right of the primary
        /// screen's work area.
        /// </summary>
        public ProgressType ProgressType
        {
            get => m_progressType;
            set
            {
                try
                {
                    m_progressType = value;
                    // Starts from the current height, but every case overwrites it, so the old
                    // height never survives.
                    int formHeight = Height;
                    switch (m_progressType)
                    {
                        // BriveDor shares its block with default, so any value not listed below
                        // also gets the backup-only layout.
                        case ProgressType.BriveDor:
                        default:
                            {
                                panelBackupProg.Show();
                                // panel1 spans Y 1 to 47 in the designer, so the backup panel
                                // starts at 48. With its height of 194 its bottom is 242,
                                // formHeight becomes 244, and the form Height becomes 274.
                                panelBackupProg.Top = panel1.Bottom + 1;
                                pnlSyncProgress.Hide();
                                formHeight = panelBackupProg.Bottom + 2;
                                break;
                            }
                        // Sync-only layout. It hides the backup panel and both header labels, and
                        // places the sync panel 15 px below the hide icon.
                        case ProgressType.Sync:
                            {
                                panelBackupProg.Hide();
                                lblBkpRestProg.Hide();
                                lblUserName_frmBkpProgress.Hide();
                                pnlSyncProgress.Show();
                                pnlSyncProgress.Top = pictBkpHide.Bottom + 15;
                                formHeight = pnlSyncProgress.Bottom + 2;
                                break;
                            }

                        // Both sections are shown, with the sync panel 2 px under the backup
                        // panel, and the form grows to fit both.
                        case ProgressType.BriveDorSync:
                            {
                                panelBackupProg.Show();
                                pnlSyncProgress.Show();
                                panelBackupProg.Top = panel1.Bottom + 1;
                                pnlSyncProgress.Top = panelBackupProg.Bottom + 2;
                                formHeight = pnlSyncProgress.Bottom + 2;
                                break;
                            }
                    }
                    // Only the height and position changes are marshalled to the UI thread. The
                    // Show, Hide and Top assignments above run on whichever thread called the
                    // setter.
                    if (InvokeRequired)
                    {
                        this.Invoke(new MethodInvoker(() =>
                        {
                            // The extra 30 px added on top of the content height leaves room for
                            // the window frame. Left and Top keep a 10 px gap from the right and
                            // bottom edges of the work area.
                            this.Height = formHeight + 30;
                            this.Left = Screen.PrimaryScreen.WorkingArea.Right - this.Width - 10;
                            this.Top = Screen.PrimaryScreen.WorkingArea.Bottom - this.Height - 10;
                        }));
                    }
                    else
                    {
                        this.Height = formHeight + 30;
                        Left = Screen.PrimaryScreen.WorkingArea.Right - this.Width - 10;
                        this.Top = Screen.PrimaryScreen.WorkingArea.Bottom - this.Height - 10;
                    }
                }
                catch (Exception ex)
                {
                    objUtil.Write_Trace("Error in ProgressTpe.Setter : " + ex.ToString());

                }
            }

        }
        /// <summary>
        /// Draws the separator line at the top of the sync panel. The rectangle width comes from
        /// the form width, not the panel width.
        /// </summary>
        private void pnlSyncProgress_Paint(object sender, PaintEventArgs e)
        {
            try
            {
                Graphics g = e.Graphics;
                Rectangle rectangle = new Rectangle(13, 10, this.Width - 35, 2);
                Pen p = new Pen(Color.FromArgb(120, 150, 166));
                // With a 1 px pen, DrawRoundedRectangle shrinks the 2 px high rectangle by 1 on
                // each side. The shape becomes X 14, Y 11, width Width-37 and height 0, so a flat
                // stroke with round caps is drawn.
                DrawRoundedRectangle(g, rectangle, 1, p, Color.FromArgb(120, 150, 166));
            }
            catch
            {
            }
        }
        /// <summary>
        /// Builds a closed path from four quarter arcs, clockwise from the top-left, using
        /// CornerRadius as the width and height of each arc's box. It first shrinks the bounds by
        /// the ceiling of the pen width so the stroke stays inside the original rectangle. It also
        /// sets round caps on the caller's pen, which changes that Pen object.
        /// </summary>
        private void DrawRoundedRectangle(Graphics gfx, Rectangle Bounds, int CornerRadius, Pen DrawPen, Color FillColor)
        {
            try
            {
                int strokeOffset = Convert.ToInt32(Math.Ceiling(DrawPen.Width));
                Bounds = Rectangle.Inflate(Bounds, -strokeOffset, -strokeOffset);
                DrawPen.StartCap = DrawPen.EndCap = LineCap.Round;

                var gfxPath = new GraphicsPath();
                gfxPath.AddArc(Bounds.X, Bounds.Y, CornerRadius, CornerRadius, 180, 90);
                gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y, CornerRadius, CornerRadius, 270, 90);
                gfxPath.AddArc(Bounds.X + Bounds.Width - CornerRadius, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 0, 90);
                gfxPath.AddArc(Bounds.X, Bounds.Y + Bounds.Height - CornerRadius, CornerRadius, CornerRadius, 90, 90);
                gfxPath.CloseAllFigures();

                // Fill comes before outline so the stroke is painted over the fill edge. Errors
                // are traced, not thrown, so painting continues.
                gfx.FillPath(new SolidBrush(FillColor), gfxPath);
                gfx.DrawPath(DrawPen, gfxPath);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.DrawRoundedRectangle: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Replaces the default background painting, because the base method is not called. Both
        /// gradient stops are opaque white, so the client area is painted solid white.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            try
            {
                var r = new Rectangle(0, 0, ClientRectangle.Width, ClientRectangle.Height);
                var rbottom = new Rectangle(0, Height - 1, Width, 1);
                var rleft = new Rectangle(0, 0, 1, Height);
                var rtop = new Rectangle(0, 0, Width, 1);
                var rRight = new Rectangle(Width - 1, 0, 1, Height);
                // A zero-width or zero-height client rectangle is skipped, because
                // LinearGradientBrush rejects empty rectangles.
                if ((r.Width > 0) && (r.Height > 0))
                {
                    var brush = new LinearGradientBrush(r, Color.FromArgb(255, 255, 255, 255), Color.FromArgb(255, 255, 255, 255), LinearGradientMode.Vertical);
                    e.Graphics.FillRectangle(brush, r);
                }

                var g = e.Graphics;
                var rOuter = new Rectangle(-1, -1, Width + 1, Height + 1);

            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.OnPaintBackground: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Returns the pixel height a label needs for its wrapped text at its current client width.
        /// Height is unbounded during measuring, the result is never less than one font line, and
        /// vertical padding is added. For example, one line in a 15 px font with 2 px top and 3 px
        /// bottom padding gives 20. Any exception returns 0.
        /// </summary>
        public int CalcLabelHeight(Label lbl)
        {
            try
            {
                var size = new System.Drawing.Size(lbl.ClientSize.Width, int.MaxValue);
                size = TextRenderer.MeasureText(lbl.Text, lbl.Font, size,
                   TextFormatFlags.WordBreak |
                   TextFormatFlags.TextBoxControl);

                int height = size.Height;
                if (height < lbl.Font.Height)
                    height = lbl.Font.Height;

                return height + lbl.Padding.Vertical;
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Shows the bar with empty overlay text and rewinds it to 0 when it is full, so a new run
        /// starts from an empty bar.
        /// </summary>
        private void BeginProgressBar()
        {
            try
            {
                progressBarBkp.Show();
                progressBarBkp.ProgressText = string.Empty;
                if (progressBarBkp.Value >= 100)

                {
                    progressBarBkp.Value = 0;
                }

                Thread.Sleep(2);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.BeginProgressBar: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// To format filename
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private string FormatFileName(string filename, string type)
        {
            try
            {
                switch (type)
                {
                    case "1":
                        return LocalizationUtility.GetLocalizationString("MSG_FULLBKP") + filename;
                    case "2":
                        return LocalizationUtility.GetLocalizationString("MSG_INCRMTLBKP") + filename;
                    default:
                        return filename;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.FormatFileName: " + ex.Message.ToString());
                return "";
            }
        }

        /// <summary>
        /// To format size
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public string FormatSize(double bytes)
        {
            string[] lstrPrefix = { "B", "KB", "MB", "GB", "TB" };
            int lnCnt;
            double ldAns = bytes;
            try
            {
                lnCnt = 0;
                while ((int)(bytes / 1024) > 0)
                {
                    ldAns = bytes / 1024;
                    lnCnt++;
                    bytes /= 1024;
                }
                return String.Format("{0:0.00} {1}", ldAns, lstrPrefix[lnCnt]);

            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.FormatSize: " + ex.Message.ToString());
                return "";
            }
        }

        /// <summary>
        /// Thread-pool clock that refreshes the elapsed label once a second. It runs only between a
        /// start in UpdateProgressBar or Dummy50Progress and ResetTimer.
        /// </summary>
        System.Timers.Timer backupElapsed_Timer;
        /// <summary>
        /// Pauses and resumes with the backup pause state, so the displayed elapsed time freezes
        /// while the job is paused.
        /// </summary>
        Stopwatch backupElapsed_Stopwatch;
        /// <summary>
        /// Captured from SynchronizationContext.Current at the top of UpdateProgressBar and
        /// Dummy50Progress. Both methods set it before they can start the timer, so the Elapsed
        /// handler has a context to send through.
        /// </summary>
        private SynchronizationContext uiContext;
        /// <summary>
        /// Milliseconds already elapsed before the stopwatch was started, parsed from the job's
        /// reported elapsed text. The displayed time is this value plus the stopwatch time.
        /// </summary>
        private long StartMillisecond;

        /// <summary>
        /// to set Description
        /// </summary>
        /// <param name="strDesc"></param>
        public void SetDesc(string strDesc)
        {
            try
            {
                lblFilePath.Text = strDesc;
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.SetDesc: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Each tick adds the stopwatch time to the stored offset and formats it as hh:mm:ss using
        /// only the Hours component. For example, an offset of 3,723,000 ms (01:02:03) plus 5,000
        /// ms gives "01:02:08", and 25 hours would show as 01. Send blocks the pool thread until
        /// the UI thread has set the label.
        /// </summary>
        private void BackupElapsed_Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                TimeSpan cuTS = TimeSpan.FromMilliseconds(StartMillisecond + backupElapsed_Stopwatch.ElapsedMilliseconds);
                string ElapsedTime = String.Format("{0:D2}:{1:D2}:{2:D2}", cuTS.Hours, cuTS.Minutes, cuTS.Seconds);
                uiContext.Send(x => lblTimeElapsedVal.Text = ElapsedTime, null);
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("BackupElapsed_Timer_Elapsed: " + ex.Message);
            }
        }


        /// <summary>
        /// Stops the clock and sets the stopwatch to zero, but leaves StartMillisecond unchanged.
        /// The image and SQL paths always overwrite the offset on the next start. The file path
        /// overwrites it only when elapsed text is supplied.
        /// </summary>
        public void ResetTimer()
        {
            try
            {
                backupElapsed_Timer.Stop();
                backupElapsed_Stopwatch.Stop();
                backupElapsed_Stopwatch.Reset();
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("ResetTimer: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the elapsed clock if it is idle, not paused, and elapsed text was supplied. It
        /// then fixes the bar at 50% and switches to the running view: the estimate and pause
        /// button are hidden, the elapsed and bandwidth panels are shown, and the indeterminate
        /// timer stops. Only the bar value is marshalled, so the label and panel lines need the UI
        /// thread. The empty catch hides any parse or cross-thread failure.
        /// </summary>
        public void Dummy50Progress(AttributeDetails outAttrib)
        {
            uiContext = SynchronizationContext.Current;
            try
            {
                if (!string.IsNullOrEmpty(outAttrib.fTotelapse) && !backupElapsed_Timer.Enabled && !bPauseBkp)
                {
                    long TimeInMillisecond = 0;
                    long DiskimageTimeDiff = 0;
                    if (!string.IsNullOrEmpty(outAttrib.fTotelapse))
                    {
                        string[] sstrArr = outAttrib.fTotelapse.Split(':');

                        // Parses "hh:mm:ss" into milliseconds. For example, "01:30:05" gives
                        // 3,600,000 + 1,800,000 + 5,000 = 5,405,000. Text with fewer than three
                        // parts, or with non-numeric parts, throws, and the rest of the method is
                        // skipped.
                        TimeInMillisecond = long.Parse(sstrArr[0]) * 3600000 + long.Parse(sstrArr[1]) * 60000 + long.Parse(sstrArr[2]) * 1000;
                    }
                    string DiskimageTimeElapsed = "";
                    // Adds the elapsed time stored for this user under DISKIMAGETIMEELAPSED in the
                    // server profile, parsed the same way. An empty value adds nothing.
                    objUtil.ReadUserServerProfile(outAttrib.fUserName, "DISKIMAGETIMEELAPSED", ref DiskimageTimeElapsed);
                    if (!string.IsNullOrEmpty(DiskimageTimeElapsed))
                    {
                        string[] da = DiskimageTimeElapsed.Split(':');
                        DiskimageTimeDiff = long.Parse(da[0]) * 3600000 + long.Parse(da[1]) * 60000 + long.Parse(da[2]) * 1000;
                    }
                    StartMillisecond = TimeInMillisecond + DiskimageTimeDiff;
                    backupElapsed_Timer.Start();
                    // The stopwatch restarts from zero right after the offset is set, so time
                    // already counted in StartMillisecond is not counted twice.
                    backupElapsed_Stopwatch.Reset();
                    backupElapsed_Stopwatch.Start();
                }
                if (progressBarBkp.InvokeRequired)
                {
                    progressBarBkp.Invoke(new MethodInvoker(delegate ()
                    {
                        progressBarBkp.Value = 50;
                    }));
                }
                else
                {
                    progressBarBkp.Value = 50;
                }
                lblProgPerc.Visible = true;
                lblProgPerc.Text = "50%";
                flowSchBkpTimeEstimated.Visible = false;
                customButton1.Visible = false;
                flowSchBkpTimeElapsed.Visible = true;
                bufferedPanel1.Visible = true;
                timer_BkpProgress.Enabled = false;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Main progress update path. It starts the elapsed clock when needed, cancels the
        /// indeterminate animation, derives the bar percentage from the backup kind and
        /// description, and then refreshes the percent, size, time, file and user labels. Apart
        /// from the bar value, every control is set directly, so this must run on the UI thread.
        /// Any failure is traced, and the labels after the failing line keep their old values.
        /// </summary>
        public void UpdateProgressBar(AttributeDetails outAttrib, int optType)
        {
            uiContext = SynchronizationContext.Current;
            try
            {
                bool bIsLocEncKeyused = false;
                // File backup sets, whose names contain none of the three image or SQL set names,
                // start the clock with only the reported elapsed time as the offset. Without
                // elapsed text, the previous offset is kept.
                if (!outAttrib.fBackUpsetName.Contains("IDDiskImageBkset") && !outAttrib.fBackUpsetName.Contains("IDSystemImageBkset") && !outAttrib.fBackUpsetName.Contains("IDSQLServerBkset"))
                {
                    if (!backupElapsed_Timer.Enabled && !bPauseBkp)
                    {
                        if (!string.IsNullOrEmpty(outAttrib.fTotelapse))
                        {
                            string[] sstrArr;
                            sstrArr = outAttrib.fTotelapse.Split(':');
                            long TimeInMillisecond = 0;
                            TimeInMillisecond = long.Parse(sstrArr[0]) * 3600000 + long.Parse(sstrArr[1]) * 60000 + long.Parse(sstrArr[2]) * 1000;

                            StartMillisecond = TimeInMillisecond;
                        }
                        backupElapsed_Timer.Start();
                        backupElapsed_Stopwatch.Reset();
                        backupElapsed_Stopwatch.Start();
                    }
                }
                else
                {
                    // Image and SQL sets start the clock when elapsed text exists or at the
                    // MSG_PREP_FILE_LIST stage. They add the user's stored DISKIMAGETIMEELAPSED to
                    // the offset, so time from an earlier stage carries over.
                    if (!string.IsNullOrEmpty(outAttrib.fTotelapse) || outAttrib.fDesc == "MSG_PREP_FILE_LIST")
                    {
                        if (!backupElapsed_Timer.Enabled && !bPauseBkp)
                        {
                            long TimeInMillisecond = 0;
                            long DiskimageTimeDiff = 0;
                            if (!string.IsNullOrEmpty(outAttrib.fTotelapse))
                            {
                                string[] sstrArr = outAttrib.fTotelapse.Split(':');

                                TimeInMillisecond = long.Parse(sstrArr[0]) * 3600000 + long.Parse(sstrArr[1]) * 60000 + long.Parse(sstrArr[2]) * 1000;
                            }
                            string DiskimageTimeElapsed = "";
                            objUtil.ReadUserServerProfile(outAttrib.fUserName, "DISKIMAGETIMEELAPSED", ref DiskimageTimeElapsed);
                            if (!string.IsNullOrEmpty(DiskimageTimeElapsed))
                            {
                                string[] sstrArr = DiskimageTimeElapsed.Split(':');
                                DiskimageTimeDiff = long.Parse(sstrArr[0]) * 3600000 + long.Parse(sstrArr[1]) * 60000 + long.Parse(sstrArr[2]) * 1000;
                            }
                            StartMillisecond = TimeInMillisecond + DiskimageTimeDiff;
                            backupElapsed_Timer.Start();
                            backupElapsed_Stopwatch.Reset();
                            backupElapsed_Stopwatch.Start();
                        }
                    }
                }
                // A real update cancels the indeterminate animation and clears the bar and the
                // shared counter, so the next tick cannot overwrite the real percentage.
                if (timer_BkpProgress.Enabled == true)
                {
                    progressBarBkp.Value = 0;
                    timer_BkpProgress.Enabled = false;
                    BACKUP_DUMMY_PROGRESS = 0.00;
                }
                bIsLocEncKeyused = false;
                string percentage = "";
                // An empty fTotpercentage leaves the bar as it was and, further down, hides the
                // percent label.
                if (outAttrib.fTotpercentage != "")
                {
                    string sDataValue = string.Empty;
                    // Disk-image progress is halved unless the current set name ends with
                    // "[local]" (any case) and its local-encryption flag is not "1". Non-local
                    // sets are always halved. Integer division truncates, so 75 becomes 37.
                    if (outAttrib.fDesc.Contains("Disk image"))
                    {
                        customButton1.Visible = false;
                        objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DiskImageCurrBackupSetName", ref sDataValue);
                        if (sDataValue.Trim().ToLowerInvariant().EndsWith("[local]"))
                        {
                            string bIsLocalEncKeyselected = string.Empty;
                            string strProfVariable = string.Empty;

                            // The system-image local set reads the DiskImageHDDLocalEnc flag, and
                            // every other local disk-image set reads DiskImageLocalEnc.
                            strProfVariable = sDataValue.Trim().ToLower() == "IDSystemImageBkset[Local]".ToLower() ? "DiskImageHDDLocalEnc" : "DiskImageLocalEnc";
                            objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, strProfVariable, ref bIsLocalEncKeyselected);
                            if (bIsLocalEncKeyselected.Trim() == "1")
                            {
                                bIsLocEncKeyused = true;
                            }
                            else
                            {
                                bIsLocEncKeyused = false;
                            }
                        }
                        else
                        {
                            bIsLocEncKeyused = true;
                        }
                        if (bIsLocEncKeyused)
                        {
                            percentage = (int.Parse(outAttrib.fTotpercentage) / 2).ToString();
                        }
                        else
                        {
                            percentage = outAttrib.fTotpercentage;
                        }
                    }
                    else if (outAttrib.fDesc.Contains("SQLProgress"))
                    {
                        customButton1.Visible = false;
                        if (outAttrib.fDesc.Contains("SQLProgress"))
                        {
                            objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQLCurrBackupSetName", ref sDataValue);
                            if (sDataValue.Trim().ToLowerInvariant().EndsWith("[local]"))
                            {
                                string bIsLocalEncKeyselected = string.Empty;
                                string strProfVariable = string.Empty;
                                strProfVariable = "SQLServerLocalEnc";

                                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, strProfVariable, ref bIsLocalEncKeyselected);
                                if (bIsLocalEncKeyselected.Trim() == "1")
                                {
                                    bIsLocEncKeyused = true;
                                }
                                else
                                {
                                    bIsLocEncKeyused = false;
                                }
                            }
                            else
                            {
                                bIsLocEncKeyused = true;
                            }
                            if (bIsLocEncKeyused)
                            {
                                percentage = (int.Parse(outAttrib.fTotpercentage) / 2).ToString();
                            }
                            else
                            {
                                percentage = outAttrib.fTotpercentage;
                            }
                        }
                    }
                    else if (outAttrib.fBackUpsetName.Contains("IDDiskImageBkset") || outAttrib.fBackUpsetName.Contains("IDSystemImageBkset") || outAttrib.fBackUpsetName.Contains("IDSQLServerBkset"))
                    {
                        percentage = (50 + int.Parse(outAttrib.fTotpercentage) / 2).ToString();
                    }
                    else
                    {
                        percentage = outAttrib.fTotpercentage;
                    }
                    if (progressBarBkp.InvokeRequired)
                    {
                        progressBarBkp.Invoke(new MethodInvoker(delegate ()
                    {
                        progressBarBkp.Value = (int)Convert.ToDouble(percentage);
                    }));
                    }
                    else
                    {
                        progressBarBkp.Value = (int)Convert.ToDouble(percentage);
                    }
                }
                // Shows the file name with its size in brackets, with fSize first converted to
                // Int64 text by ConvertToType.
                string FileName = outAttrib.fName + "    [" + Util.FormatSize(long.Parse(Util.ConvertToType("int64", outAttrib.fSize))) + "]";
                if (outAttrib.fTotpercentage != "")
                {
                    lblProgPerc.Visible = true;
                    lblProgPerc.Text = percentage + "%";
                }
                else
                {
                    lblProgPerc.Visible = false;
                }

                // Sets the elapsed label at once, without waiting for the next timer tick, using
                // the same offset-plus-stopwatch sum as the timer handler.
                TimeSpan TS = TimeSpan.FromMilliseconds(StartMillisecond + backupElapsed_Stopwatch.ElapsedMilliseconds);
                string ElapsedTime = String.Format("{0:D2}:{1:D2}:{2:D2}", TS.Hours, TS.Minutes, TS.Seconds);
                lblTimeElapsedVal.Text = ElapsedTime;
                lblTimeLeftVal.Text = outAttrib.fTotleft;
                progressBarBkp.ProgressText = "";

                Util.ConvertToType("Double", outAttrib.fCumSize);

                // The transferred amount is capped at the total. For example, 120 MB done out of a
                // 100 MB total shows as 100 MB of 100 MB.
                long ldDataSize1 = long.Parse(Util.ConvertToType("int64", outAttrib.fCumSize));
                long ldTrfrate = long.Parse(Util.ConvertToType("int64", outAttrib.fTottrfrate));
                if (ldDataSize1 > ldTrfrate) ldDataSize1 = ldTrfrate;
                // Disk-image and advanced SQL progress hide the byte counts and the file path,
                // because per-file details are not shown for them.
                if (outAttrib.fDesc.Contains("Disk image") || outAttrib.fDesc.Contains("MSG_ADV_SQL_BKPPROG"))
                {
                    lblProgressText.Visible = false;
                    lblFilePath.Visible = false;
                }
                lblProgressText.Text = Util.FormatSize(ldDataSize1) + LocalizationUtility.GetLocalizationString("MSG_OUTOF") + Util.FormatSize(ldTrfrate) + "       (" + outAttrib.fTrfrate + ")";
                // optType 1 or 5 prefixes the backup kind and optType 2 shows the bare name. Any
                // other optType leaves the path label unchanged.
                if (optType == 1 || optType == 5)
                {
                    lblFilePath.Text = FormatFileName(FileName, outAttrib.fType);
                }
                else if (optType == 2)
                {
                    lblFilePath.Text = FileName;
                }
                // The bandwidth panel is hidden for optType 5 and for image or SQL descriptions.
                // Otherwise it is shown unless optType is 2, which leaves its visibility
                // unchanged.
                if (optType == 5)
                {
                    bufferedPanel1.Visible = false;
                }
                else if (outAttrib.fDesc.Contains("Disk image") || outAttrib.fDesc.Contains("MSG_ADV_SQL_BKPPROG"))
                {
                    bufferedPanel1.Visible = false;
                }
                else if (optType != 2 && !outAttrib.fDesc.Contains("Disk image"))
                {
                    bufferedPanel1.BringToFront();
                    bufferedPanel1.Visible = true;
                }
                // The user-name label is right-aligned so its right edge sits 5 px past the
                // pause/stop panel's right edge.
                if (!string.IsNullOrEmpty(outAttrib.fUserName))
                {
                    lblUserName_frmBkpProgress.Visible = true;
                    lblUserName_frmBkpProgress.Text = outAttrib.fUserName;
                    lblUserName_frmBkpProgress.Left = bufPanel_PauseStop.Right - lblUserName_frmBkpProgress.Width + 5;
                }
                else
                {
                    lblUserName_frmBkpProgress.Visible = false;
                    lblUserName_frmBkpProgress.Text = string.Empty;
                }

            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.UpdateProgressBar: " + objException.Message.ToString());
            }

        }
        /// <summary>
        /// Stop handler. The operation word is restore if the lowercased title contains the
        /// localized restore word, and backup otherwise. After Yes is confirmed, a backup writes 3
        /// to the schedule terminate file and clears both the shared and per-user pause flags,
        /// while a restore writes 3 to the restore terminate file. It then resets the clock, blocks
        /// the UI thread for one second, and hides the window.
        /// </summary>
        private void pictBkpstop_Click(object sender, EventArgs e)
        {
            try
            {
                string str = string.Empty;
                if (lblBkpRestProg.Text.ToLowerInvariant().Contains(LocalizationUtility.GetLocalizationString("MSG_OPTIT_REST")))
                {
                    str = LocalizationUtility.GetLocalizationString("MSG_OPTIT_REST");
                }
                else
                {
                    str = LocalizationUtility.GetLocalizationString("MSG_OPTIT_BKP");
                }
                if (MessageBoxForm.Show(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_STOPSCHEDULEDBKP"), str), "", MessageBoxFormButtons.YesNo) == DialogResult.Yes)
                {
                    if (str == LocalizationUtility.GetLocalizationString("MSG_OPTIT_BKP"))
                    {
                        objUtil.WriteintoUTF8file(LOCALPATH, SCH_TERM_FILE, "3", true);
                        // The per-user PAUSEBACKUP flag lives in the server INI under the folder
                        // named by UserName, so UserName must be set before Stop is used.
                        objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PAUSEBACKUP", "0");
                        objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", "0");
                    }
                    else
                    {
                        objUtil.WriteintoUTF8file(LOCALPATH, SCH_RESTORE_TERM_FILE, "3", true);
                    }
                    ResetTimer();
                    Thread.Sleep(1000);
                    this.Hide();
                }
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.pictBkpstop_Click: " + objException.Message.ToString());
            }
        }
        /// <summary>
        /// Raised after a user pause or resume with "1" for paused or "0" for resumed, once both
        /// profile flags have been written.
        /// </summary>
        public event EventHandler<Util.StatusEventArgs> PauseResUpdated;

        /// <summary>
        /// Toggles the backup pause. It freezes or resumes the stopwatch, while the timer keeps
        /// ticking and showing the frozen value. It writes the shared PAUSEBACKUP_SCH and per-user
        /// PAUSEBACKUP flags, updates the button caption, and notifies subscribers. The captions
        /// are fixed English strings, not localized ones.
        /// </summary>
        private void pictBkpPauseRes_Click(object sender, EventArgs e)
        {
            try
            {
                if (bPauseBkp == true)
                {
                    bPauseBkp = false;
                    backupElapsed_Stopwatch.Start();
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", "0");
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PAUSEBACKUP", "0");
                    customButton1.Text = "Pause";
                    if (PauseResUpdated != null)
                    {
                        PauseResUpdated(this, new Util.StatusEventArgs("0"));
                    }
                }
                else
                {
                    bPauseBkp = true;
                    backupElapsed_Stopwatch.Stop();
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PAUSEBACKUP_SCH", "1");
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\" + UserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PAUSEBACKUP", "1");
                    customButton1.Text = "Resume";
                    if (PauseResUpdated != null)
                    {
                        PauseResUpdated(this, new Util.StatusEventArgs("1"));
                    }
                }
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.pictBkpPauseRes_Click: " + objException.Message.ToString());
            }
        }

        /// <summary>
        /// Only hides the window, so the instance, its timers and its state stay alive for the next
        /// Show.
        /// </summary>
        private void pictBkpHide_Click(object sender, EventArgs e)
        {
            try
            {
                Hide();
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.pictBkpHide_Click: " + objException.Message.ToString());
            }
        }

        /// <summary>
        /// A user close is turned into a hide, so the single form instance can be shown again.
        /// Closes for any other reason, such as Windows shutdown or Application.Exit, go ahead.
        /// </summary>
        private void FrmbkpProgress_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        /// <summary>
        /// Releases mouse capture and hands the click to Windows as a caption click, which starts
        /// moving the window.
        /// </summary>
        private void frmbkpProgress_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.frmbkpProgress_MouseDown: " + objException.Message.ToString());
            }
                
        }

        /// <summary>
        /// On first show, docks the form at the bottom right of the work area, sets the logo and
        /// sync icon from the current state, and lays out the slider row again.
        /// </summary>
        private void frmbkpProgress_Load(object sender, EventArgs e)
        {
            try
            {
                this.Left = Screen.PrimaryScreen.WorkingArea.Right - this.Width - 10;
                this.Top = Screen.PrimaryScreen.WorkingArea.Bottom - this.Height - 10;
                pictBoxLogo.Image = Properties.Resources.popup_logo;
                if (m_bIsSyncPaused)
                    pic_SyncPause.Image = Properties.Resources.ide_ico_resume_nor;
                else
                    pic_SyncPause.Image = Properties.Resources.ide_ico_pause_nor;
                AlignControls();
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.frmbkpProgress_Load: " + objException.Message.ToString());
            }
        }

        /// <summary>
        /// To rerender window
        /// </summary>
        public void RerenderWindow()
        {
            LocalizationUtility.RenderControls(this);
            if (AppID == "4")
            {
                lblBkpRestProg.Text = LocalizationUtility.GetLocalizationString("MSG_IB_BKP_PROG");
            }
            AlignControls();
        }
        /// <summary>
        /// Chains the slider and help icons after the bandwidth label, and the sync pause icon
        /// after the sync status label, each 2 px after the previous right edge. It must run again
        /// whenever those labels change width.
        /// </summary>
        private void AlignControls()
        {
            sliderBandwidth.Left = lblBWUsage.Right + 2;
            pic_BWHelp.Left = sliderBandwidth.Right + 2;
            pic_AutoPauseHelp.Left = pic_BWHelp.Right + 2;
            pic_SyncPause.Left = lblSyncStatus.Right + 2;
        }
        /// <summary>
        /// Indeterminate animation. At the designer's 1000 ms interval the bar advances 1 per tick,
        /// and on reaching 100 it wraps to 0 and then to 1. The bar therefore cycles from 1 to 100
        /// every 100 seconds until real progress arrives.
        /// </summary>
        private void timer_BkpProgress_Tick(object sender, EventArgs e)
        {
            try
            {
                progressBarBkp.ProgressText = "";
                if (progressBarBkp.Value >= 100)

                {
                    progressBarBkp.Value = 0;
                    BACKUP_DUMMY_PROGRESS = 0.00;
                }
                BACKUP_DUMMY_PROGRESS = BACKUP_DUMMY_PROGRESS + 1;
                progressBarBkp.Value = (int)BACKUP_DUMMY_PROGRESS;
            }
            catch (Exception ex)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.timer_BkpProgress_Tick: " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Like SetDesc, it writes the path label directly. If that fails it clears the title label
        /// instead.
        /// </summary>
        public void SetLablebox(string strLableText)
        {
            try
            {
                lblFilePath.Text = strLableText;
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.SetLablebox: " + objException.Message.ToString());
                lblBkpRestProg.Text = "";
            }
        }
        /// <summary>
        ///To SetTitle
        /// </summary>
        /// <param name="sSchOpName"></param>

        public void SetTitle(string sSchOpName, int optype = 0)
        {
            string sFromat = "";
            try
            {
                sFromat = Util.ProductName + " - ";
                lblBkpRestProg.Text = sFromat + sSchOpName + LocalizationUtility.GetLocalizationString("MSG_PGRS");

                if (sSchOpName.ToLowerInvariant() == LocalizationUtility.GetLocalizationString("MSG_OPTIT_REST"))
                {
                    bufferedPanel1.Visible = false;
                    customButton1.Visible = false;
                }
                else if (sSchOpName.ToLowerInvariant() == LocalizationUtility.GetLocalizationString("MSG_LOCALBKP").ToLowerInvariant())
                {
                    bufferedPanel1.Visible = false;
                    customButton1.Visible = true;
                }
                else if (optype == 16)
                {
                    bufferedPanel1.Visible = false;
                }
                else
                {
                    bufferedPanel1.Visible = true;
                    customButton1.Visible = true;
                }

            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.SetTitle: " + objException.Message.ToString());
            }
        }
        /// <summary>
        /// Starts or stops the indeterminate animation. This is a WinForms timer whose ticks run on
        /// the UI thread, so it should be toggled from that thread. If the change fails, the timer
        /// is forced off.
        /// </summary>
        public void EnableDisableTimer(bool bEnable)
        {
            try
            {
                timer_BkpProgress.Enabled = bEnable;
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.EnableDesableTimer: " + objException.Message.ToString());
                timer_BkpProgress.Enabled = false;
            }

        }

        ///<summary>
        /// SetResetBkpProgressctl
        ///</summary>
        ///<param name="bVisible"></param>
        public bool SetResetBkpProgressctl(bool bVisible)
        {
            try
            {
                if (lblProgPerc.InvokeRequired)
                {
                    lblProgPerc.Invoke(new MethodInvoker(delegate ()
                   {
                       lblProgPerc.Visible = bVisible;
                   }));
                }
                else
                {
                    lblProgPerc.Visible = bVisible;
                }
                if (flowSchBkpTimeElapsed.InvokeRequired)
                {
                    flowSchBkpTimeElapsed.Invoke(new MethodInvoker(delegate ()
                    {
                        flowSchBkpTimeElapsed.Visible = bVisible;
                    }));
                }
                else
                {
                    flowSchBkpTimeElapsed.Visible = bVisible;
                }
                if (flowSchBkpTimeEstimated.InvokeRequired)
                {
                    flowSchBkpTimeEstimated.Invoke(new MethodInvoker(delegate ()
                    {
                        flowSchBkpTimeEstimated.Visible = bVisible;
                    }));
                }
                else
                {
                    flowSchBkpTimeEstimated.Visible = bVisible;
                }
                if (customButton1.InvokeRequired)
                {
                    customButton1.Invoke(new MethodInvoker(delegate ()
                    {
                        customButton1.Visible = bVisible;
                    }));
                }
                else
                {
                    // When called on the UI thread, a title that names a restore keeps the pause
                    // button hidden whatever bVisible is.
                    if (lblBkpRestProg.Text.ToLowerInvariant().Contains(LocalizationUtility.GetLocalizationString("MSG_OPTIT_REST")))
                    {
                        customButton1.Visible = false;
                    }
                    else
                    {
                        customButton1.Visible = bVisible;
                    }
                }
                if (lblProgressText.InvokeRequired)
                {
                    lblProgressText.Invoke(new MethodInvoker(delegate ()
                    {
                        lblProgressText.Visible = bVisible;
                    }));
                }
                else
                {
                    lblProgressText.Visible = bVisible;
                }
                if (customButton2.InvokeRequired)
                {
                    customButton2.Invoke(new MethodInvoker(delegate ()
                    {
                        customButton2.Visible = bVisible;
                    }));
                }
                else
                {
                    customButton2.Visible = true;
                }
                if (bVisible == false)
                {
                    EnableDisableTimer(true);
                }
                return true;
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.SetResetBkpProgressctl: " + objException.Message.ToString());
                return false;
            }
        }
        /// <summary>
        /// Sets the bar value, marshalling to the UI thread when needed. Out-of-range values
        /// surface as a traced exception.
        /// </summary>
        public void SetProgressBarValue(int nValue)
        {
            try
            {
                if (progressBarBkp.InvokeRequired)
                {
                    progressBarBkp.Invoke(new MethodInvoker(delegate
                    {
                        progressBarBkp.Value = nValue;
                    }));
                }
                else
                {
                    progressBarBkp.Value = nValue;
                }
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.SetProgressBarValue: " + objException.Message.ToString());
            }
        }
        private void pictBkpPauseRes_MouseHover(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The tooltip text is loaded on each hover, so it follows the current UI culture.
        /// </summary>
        private void pictBkpHide_MouseHover(object sender, EventArgs e)
        {
            try
            {
                toolTips.SetToolTip(pictBkpHide, IDComponent.AppResource.ToolTips.GetLocalizationString("TT_HIDEPROGRESS"));
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.pictBkpHide_MouseHover: " + objException.Message.ToString());
            }
        }


        /// <summary>
        /// Chooses the operation word with the same title test as the Stop click, and puts the
        /// tooltip on the Stop button, not on the control that raised the event.
        /// </summary>
        private void pictBkpstop_MouseHover(object sender, EventArgs e)
        {
            try
            {
                string str = string.Empty;
                if (lblBkpRestProg.Text.ToLowerInvariant().Contains(LocalizationUtility.GetLocalizationString("MSG_OPTIT_REST")))
                {
                    str = LocalizationUtility.GetLocalizationString("MSG_OPTIT_REST");
                }
                else
                {
                    str = LocalizationUtility.GetLocalizationString("MSG_OPTIT_BKP");
                }
                toolTips.SetToolTip(customButton2, Util.GetMsg(IDComponent.AppResource.ToolTips.GetLocalizationString("TT_STOPSCHBACKUP"), str));
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.pictBkpstop_MouseHover: " + objException.Message.ToString());
            }
        }
        private delegate void delSetRestorepauseStatus(object bPause);
        /// <summary>
        /// Applies a pause state pushed in from outside. If needed, it re-enters itself
        /// synchronously on the UI thread through Invoke and returns. bPause must be a boxed bool;
        /// otherwise the cast throws and is traced. Unlike the click handler, it writes no profile
        /// flags and raises no event. It only updates bPauseBkp, the button image, tooltip and
        /// caption, and the stopwatch.
        /// </summary>
        public void SetRestPauseStatus(object bPause)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new delSetRestorepauseStatus(SetRestPauseStatus), new object[] { bPause });
                return;
            }

            try
            {
                // The UI culture is reapplied on this thread before the localized tooltip text is
                // looked up.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(LocalizationResourceManager.Instance.UserChosenLanguage);
                bPauseBkp = (bool)bPause;
                string toolTipMsg = IDComponent.AppResource.ToolTips.GetLocalizationString("TT_RESUMESCHBACKUP");
                Image img = Properties.Resources.ide_main_ico_resume;
                // Running shows the pause image and tip, and paused shows the resume image and
                // tip.
                if (!(bool)bPause)
                {
                    toolTipMsg = IDComponent.AppResource.ToolTips.GetLocalizationString("TT_PAUSESCHBACKUP");
                    img = Properties.Resources.ide_main_ico_pause;
                }
                if (customButton1.InvokeRequired)
                {
                    customButton1.Invoke(new MethodInvoker(delegate ()
                    {
                        toolTips.SetToolTip(customButton1, toolTipMsg);
                        customButton1.Image = img;
                    }));
                }
                else
                {
                    toolTips.SetToolTip(customButton1, toolTipMsg);
                    customButton1.Image = img;
                }
                if ((bool)bPause)
                {
                    customButton1.Text = "Resume";
                    backupElapsed_Stopwatch.Stop();
                }
                else
                {
                    customButton1.Text = "Pause";
                    backupElapsed_Stopwatch.Start();
                }
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.SetRestPauseStatus: " + objException.Message.ToString());
            }
        }

        private void pictBkpstop_MouseLeave(object sender, EventArgs e)
        {
        }

        private void pictBkpstop_MouseDown(object sender, MouseEventArgs e)
        {
        }

        private void pictBkpstop_MouseUp(object sender, MouseEventArgs e)
        {
        }

        private void pictBkpPauseRes_MouseLeave(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Fires only for user drags, not for programmatic Value changes. It saves the new
        /// percentage to AUTOPAUSE/BANDWIDTHPAUSE when auto-pause is on, and to the normal
        /// BANDWIDTH key otherwise.
        /// </summary>
        private void sliderBandwidth_Scroll(object sender, EventArgs e)
        {
            string sConnStaus = "";
            try
            {
                lbl_BWPercentage.Text = sliderBandwidth.Value.ToString() + "%";
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AUTOPAUSECHECK", ref sConnStaus);
                if (sConnStaus.Trim() == "1")
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "AUTOPAUSE", "BANDWIDTHPAUSE", sliderBandwidth.Value.ToString());
                }
                else
                {
                    objUtil.WriteUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "BANDWIDTH", sliderBandwidth.Value.ToString());
                }
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in Preference sliderBandwidth_Scroll: " + objException.Message.ToString());
            }

        }

        /// <summary>
        /// Runs on both show and hide. With auto-pause on, it only refreshes the alert icon.
        /// Otherwise it loads the saved bandwidth into the slider, using 100 when nothing is saved.
        /// </summary>
        private void frmbkpProgress_VisibleChanged(object sender, EventArgs e)
        {
            string sBWPercentage = "";
            string syncEnabled = string.Empty;
            string username = string.Empty;
            try
            {
                string sConnStaus = string.Empty;
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AUTOPAUSECHECK", ref sConnStaus);
                if (sConnStaus == "1")
                {
                    sliderBandwidth_ValueChanged(null, null);
                }
                else
                {
                    objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "BANDWIDTH", ref sBWPercentage);
                    if (sBWPercentage != "")
                    {
                        lbl_BWPercentage.Text = sBWPercentage + "%";
                        // The slider range is 1 to 100, so a saved value outside it throws. The
                        // catch then skips the layout choice below. Setting Value here raises
                        // ValueChanged but not Scroll, so nothing is written back to the profile.
                        sliderBandwidth.Value = (int)Int16.Parse(Util.ConvertToType("int16", sBWPercentage));
                    }
                    else
                    {
                        lbl_BWPercentage.Text = "100%";
                        sliderBandwidth.Value = 100;
                    }
                }
                // Only when shown: the sync section is added only if the displayed user matches
                // the profile UserName and that user's SyncEnabled is "1". Otherwise the
                // backup-only layout is used.
                if (this.Visible)
                {
                    objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref username);
                    if (username == lblUserName_frmBkpProgress.Text.Trim())
                    {
                        objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\" + lblUserName_frmBkpProgress.Text.Trim() + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", ref syncEnabled);
                        ProgressType = syncEnabled.Equals("1") ? ProgressType.BriveDorSync : ProgressType.BriveDor;
                    }
                    else
                    {
                        ProgressType = ProgressType.BriveDor;
                    }

                }
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in Prefernce frmbkpProgress_VisibleChanged: " + objException.Message.ToString());
            }
        }

        /// <summary>
        /// Update the BW Slider position
        /// </summary>
        /// <param name="nValue"></param>
        public void SetBWValue(string nValue)
        {
            try
            {
                int val = Convert.ToInt32(IDComponent.Utility.Util.ConvertToType("int32", nValue));
                if (val <= 0)
                    return;
                if (sliderBandwidth.InvokeRequired)
                {
                    sliderBandwidth.Invoke(new MethodInvoker(delegate
                    {
                        sliderBandwidth.Value = val;
                        lbl_BWPercentage.Text = val.ToString() + "%";
                    }));
                }
                else
                {
                    sliderBandwidth.Value = val;
                    lbl_BWPercentage.Text = val.ToString() + "%";
                }
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in frmbkpProgress.SetBWValue: " + objException.Message.ToString());
            }
        }
        /// <summary>
        /// Does not use the slider value. With auto-pause on, the alert icon is hidden only when
        /// both the bandwidth threshold and the PC-idle threshold are above 90. For example, 95 and
        /// 80 show it. With auto-pause off, the icon is always hidden.
        /// </summary>
        private void sliderBandwidth_ValueChanged(object sender, EventArgs e)
        {
            string sConnStaus = "";
            string sBwValue = "";
            string sMouseMoveStatus = "";
            try
            {
                objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "AUTOPAUSECHECK", ref sConnStaus);
                if (sConnStaus == "1")
                {
                    objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "AUTOPAUSE", "PCNOTINUSE", ref sMouseMoveStatus);
                    objUtil.ReadUserProfile(LOCALPATH + IBCOMMON + "\\", IBWINIDRIVEINI, "AUTOPAUSE", "BANDWIDTHPAUSE", ref sBwValue);
                    Int16 iBWValue = Int16.Parse(IDComponent.Utility.Util.ConvertToType("int16", sBwValue));
                    int iMouseMoveval = Int16.Parse(IDComponent.Utility.Util.ConvertToType("int16", sMouseMoveStatus));
                    if (iBWValue > 90 && iMouseMoveval > 90)
                    {
                        pic_AutoPauseHelp.Hide();
                    }
                    else
                    {
                        pic_AutoPauseHelp.Show();
                    }
                }
                else
                {
                    pic_AutoPauseHelp.Hide();
                }
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in Preference sliderBandwidth_ValueChanged: " + objException.Message.ToString());
            }



        }

        /// <summary>
        /// The tooltip is attached on click, not at design time, so the help text loads in the
        /// current culture.
        /// </summary>
        private void pic_BWHelp_Click(object sender, EventArgs e)
        {
            toolTips.SetToolTip(pic_BWHelp, IDComponent.AppResource.ToolTips.GetLocalizationString("TT_REGULATEBANDWIDTH"));
            System.Threading.Thread.Sleep(10);
        }

        private void pic_AutoPauseHelp_Click(object sender, EventArgs e)
        {
            toolTips.SetToolTip(pic_AutoPauseHelp, IDComponent.AppResource.ToolTips.GetLocalizationString("TT_AUTOPAUSE"));
            System.Threading.Thread.Sleep(10);
        }

        /// <summary>
        /// Replaces the sync status text, marshalling to the UI thread when needed.
        /// </summary>
        public void UpdateSyncProgress(string progress)
        {
            if (lblSyncProgress.InvokeRequired)
            {
                lblSyncProgress.Invoke(new MethodInvoker(delegate
                {
                    lblSyncProgress.Text = progress;
                }));
            }
            else
            {
                lblSyncProgress.Text = progress;
            }
        }

        /// <summary>
        /// The setter updates and shows the header label, right-aligned next to the pause/stop
        /// panel, and must run on the UI thread. The value is also the per-user folder name used
        /// when writing PAUSEBACKUP.
        /// </summary>
        public String UserName
        {
            get
            {
                return m_username;
            }
            set
            {
                m_username = value;
                lblUserName_frmBkpProgress.Text = value;
                lblUserName_frmBkpProgress.Visible = true;
                lblUserName_frmBkpProgress.Left = bufPanel_PauseStop.Right - lblUserName_frmBkpProgress.Width + 5;
            }
        }

        /// <summary>
        /// Only notifies subscribers. The paused state and the icon change when a subscriber
        /// assigns PauseSync.
        /// </summary>
        private void pic_SyncPause_Click(object sender, EventArgs e)
        {
            try
            {
                if (SyncPauseUpdated != null)
                {
                    SyncPauseUpdated();
                }
            }
            catch (Exception exc)
            {
                objUtil.Write_Trace("Error in pic_SyncPause_Click: " + exc.Message.ToString());
            }
        }

        private void pic_SyncPause_MouseHover(object sender, EventArgs e)
        {
            try
            {
                // The tooltip key depends on m_bIsSyncPaused: the paused state uses
                // MSG_VALVOTRO_PAUSE and the running state uses MSG_VALVOTRO_RESUME.
                toolTips.SetToolTip(pic_SyncPause, m_bIsSyncPaused ? IDComponent.AppResource.ToolTips.GetLocalizationString("MSG_VALVOTRO_PAUSE") : IDComponent.AppResource.ToolTips.GetLocalizationString("MSG_VALVOTRO_RESUME"));

            }
            catch
            {

            }
        }

        /// <summary>
        /// Removes every tooltip when the pointer rests on a panel body, so a tip set by an icon or
        /// button does not stay on screen.
        /// </summary>
        private void Panels_MouseHover(object sender, EventArgs e)
        {
            try
            {
                toolTips.RemoveAll();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Same drag behaviour as the form's MouseDown, so the header strip can be used to move the
        /// window.
        /// </summary>
        private void panel1_MouseDown(object sender, MouseEventArgs e)
        {
            try
            {
                ReleaseCapture();
                SendMessage(this.Handle, WM_NCLBUTTONDOWN, HT_CAPTION, 0);
            }
            catch (Exception objException)
            {
                objUtil.Write_Trace("Error in panel1.panel1_MouseDown: " + objException.Message.ToString());
            }

        }
    }
}
#pragma warning restore CS1591
