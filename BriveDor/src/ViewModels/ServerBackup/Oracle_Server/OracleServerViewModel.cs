using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows;
using System.Reflection;
using IxteZo;
using BriveDor.Models;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using System.Collections;
using System.Threading;
using System.Web;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Security.Cryptography;

using IDComponent;
using IDComponent.TCP;
using AdvanceBackup.SQLServer;
using IDComponent.Utility;
using IxteZo;
using BriveDor.Models;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.TCP;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ServerBackup.CommonControls;

using IDComponent.AppResource;
using IDUserControlLib;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.FolderSelection;
using IDUserControlLib.ViewModels.Utility;
using MessageBoxServices = IDUserControlLib.ViewModels.MessageBoxServices;

namespace BriveDor.ViewModels.ServerBackup.Oracle_Server
{
    public class OracleServerViewModel : BaseViewModel
    {
        #region Global declaration
        /// <summary>
        /// Exposes the same field that ConfigureOracleServerBackupControls fills with the trimmed
        /// LocalPath of the saved set; the setter raises no change notification.
        /// </summary>
        public string StrTempBackupLocation
        {
            get { return strTempBackupLocation; }
            set { strTempBackupLocation = value; }
        }

        private SynchronizationContext uiContext;
        /// <summary>
        /// Set on each accepted progress message: true only when the message type is
        /// LOCAL_BACKUP_SUMMARY, false for every other accepted type.
        /// </summary>
        private bool islocalprogress = false;

        /// <summary>
        /// The stopwatch measures time since the view began tracking the current run; the timer
        /// reads it once per tick and adds StartMillisecond to produce the displayed elapsed time.
        /// </summary>
        private Stopwatch backupElapsed_Stopwatch;
        /// <summary>
        /// Created with a 1000 ms interval in the constructor; UpdateBkpProgress starts it, and the
        /// pause handler and the scheduled-backup result stop it.
        /// </summary>
        private System.Timers.Timer backupElapsed_Timer;
        private string strTempBackupLocation = string.Empty;
        /// <summary>
        /// Holds the last progress response flagged IsCached; a BackupRestoreResult message clears
        /// it back to null.
        /// </summary>
        private ProgressResponse cachedresponse;
        private bool bcachedresponserecieved;
        /// <summary>
        /// Elapsed-time offset in milliseconds, taken from the server's reported elapsed time, so
        /// the display continues from the server's figure instead of restarting at zero when the
        /// view joins a running backup.
        /// </summary>
        public long StartMillisecond;
        /// <summary>
        /// Filled by the express and local drive handlers from the per-type drive key, falling back
        /// to the portable-drive keys when that key is empty.
        /// </summary>
        private string sDrive = string.Empty;
        /// <summary>
        /// Set by ConfigureDriveLocation from the selection view model; OracleServerSaveBackupSet
        /// writes it as the express or local drive key.
        /// </summary>
        private string driveLocation = string.Empty;

        /// <summary>
        /// When true, UpdateBkpProgress adds the stored DISKIMAGETIMEELAPSED value to the server's
        /// elapsed time when it seeds StartMillisecond.
        /// </summary>
        private bool bPauseBackup = false;

        /// <summary>
        /// Evaluated once when the instance is created; save and delete use it as the base
        /// directory for the drive ini profile.
        /// </summary>
        string ibLocalpath = Util.GetLocalPath();

        /// <summary>
        /// Ini name looked up from the application resources; the progress handler reads the
        /// current set name and the scheduled-pause flag from it.
        /// </summary>
        string IBWININI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
        private bool isFullScreenExpand;
        private bool _isOracleServerBackupVisible;
        private ObservableCollection<OracleBackupDatabaseDetail> _oracleBackupDatabases;
        private bool isOracleServerSaveButtonVisible;
        private bool isOracleServerDeleteButtonVisible;
        private string _oracleServerBackupTempPath;
        private bool isProgressTabVisible;
        /// <summary>
        /// Raised by ChangeStateOfWindow each time IsLoadSuccess is set to false.
        /// </summary>
        public event Action WindowStateChanged;
        /// <summary>
        /// Invoked with true when the left grid becomes hidden and with false when it becomes
        /// visible again.
        /// </summary>
        public event Action<bool> ChangeLeftGridSize;
        private string oracleServerBackupPathLabel;
        private bool browse;
        private bool _isBrivedorExpressCloudBackup;
        private ObservableCollection<EncryptionComboBoxitem> _OracleServercomboBoxitems;
        private bool isOracleServerBackupTab;
        private bool isLoadSuccess;

        #endregion

        /// <summary>
        /// After any assignment to IsFullScreenExpand, this holds the inverse of that value.
        /// </summary>
        public bool IsLeftGridVisible
        {
            get => _isLeftGridVisible;
            set
            {
                SetProperty(ref _isLeftGridVisible, value, nameof(IsLeftGridVisible));
            }
        }
        private bool _isLeftGridVisible = true;
        public bool IsFullScreenExpand
        {
            get => this.isFullScreenExpand;
            // Raises its change notification and the grid event on every assignment, even when the
            // value does not change. Example: setting true hides the left grid and invokes
            // ChangeLeftGridSize(true).
            set
            {
                this.isFullScreenExpand = value;
                RaisePropertyChanged("IsFullScreenExpand");
                this.IsLeftGridVisible = !this.isFullScreenExpand;
                if(this.IsLeftGridVisible == false)
                {
                    this.ChangeLeftGridSize?.Invoke(true);
                }
                else
                {
                    this.ChangeLeftGridSize?.Invoke(false);
                }
                
            }
        }
        #region Commands
        /// <summary>
        /// All four commands are built in the constructor with a can-execute predicate that returns
        /// true, so the buttons are never disabled by the command itself.
        /// </summary>
        public RelayCommand OracleServerBackupFileBrowseCommand { get; set; }
        public RelayCommand OracleServerScheduleNowCommand { get; set; }
        public RelayCommand SaveButtonCommand { get; set; }
        public RelayCommand DeleteButtonCommand { get; set; }


        #endregion

        #region Exchange Visible Method
        /// <summary>
        /// Placeholder bar position advanced by the timer. It cycles through 0 to 99: at 99 the
        /// next tick gives 100, which is over 99, so the value resets to 0. It raises no change
        /// notification.
        /// </summary>
        public int DummyProgressValue { get; set; }
        #endregion
        #region View Models
        public OnlineLocalCloudDriveSelectionViewModel OnlineLocalCloudDriveSelectionVM { get; set; }
        /// <summary>
        /// Holds "Express", "Local" or "Online" once a progress message has been classified;
        /// UpdateBkpProgress compares it against these strings to pick the header text.
        /// </summary>
        public string CurrentOnlineLocalCloudDriveSelection { get; set; }
        /// <summary>
        /// Supplies the host address, user name, password and OracleInstance that the load, save,
        /// delete, schedule and configure paths all read.
        /// </summary>
        public OracleServerLoginWindowViewModel OracleServerLoginWindowViewModel { get; set; }
        #endregion
        #region Public Properties
        public bool IsOracleServerBackupVisible
        {
            get => this._isOracleServerBackupVisible;
            set
            {
                this._isOracleServerBackupVisible = value;
                RaisePropertyChanged("IsOracleServerBackupVisible");
            }
        }
        /// <summary>
        /// Replaced with a fresh instance in the constructor; the timer, the pause handler and
        /// UpdateBkpProgress all write into this one object.
        /// </summary>
        public ServerBackupProgressViewModel OracleBackupProgressInstance { get; set; } = null;
        /// <summary>
        /// LoadOracleBackupDbListview clears it and then adds one entry, so after a successful load
        /// it holds exactly one database; save stops without a message when it is empty.
        /// </summary>
        public ObservableCollection<OracleBackupDatabaseDetail> OracleBackupDatabases
        {
            get
            {
                return this._oracleBackupDatabases;
            }
            set
            {
                if (this._oracleBackupDatabases != value)
                {
                    this._oracleBackupDatabases = value;
                    this.RaisePropertyChanged("OracleBackupDatabases");
                }
            }
        }

        public bool IsOracleServerSaveButtonVisible
        {
            get
            {
                return this.isOracleServerSaveButtonVisible;
            }
            set
            {
                SetProperty(ref this.isOracleServerSaveButtonVisible, value, nameof(IsOracleServerSaveButtonVisible));
            }
        }

        public bool IsOracleServerDeleteButtonVisible
        {
            get
            {
                return this.isOracleServerDeleteButtonVisible;
            }
            set
            {
                SetProperty(ref this.isOracleServerDeleteButtonVisible, value, nameof(IsOracleServerDeleteButtonVisible));
            }
        }

        /// <summary>
        /// The chosen local folder. Save rejects an empty value and a drive that is not ready, and
        /// browse, configure and delete all overwrite it.
        /// </summary>
        public string OracleServerBackupTempPath
        {
            get
            {
                return this._oracleServerBackupTempPath;
            }
            set
            {
                if (this._oracleServerBackupTempPath != value)
                {
                    this._oracleServerBackupTempPath = value;
                    this.RaisePropertyChanged("OracleServerBackupTempPath");
                }
            }
        }
        public bool IsProgressTabVisible
        {
            get
            {
                return this.isProgressTabVisible;
            }
            set
            {
                if (value != this.isProgressTabVisible)
                {
                    this.isProgressTabVisible = value;
                    this.RaisePropertyChanged("IsProgressTabVisible");
                }
            }
        }
        
        public string OracleServerBackupPathLabel
        {
            get
            {
                return this.oracleServerBackupPathLabel;
            }
            set
            {
                this.oracleServerBackupPathLabel = value;
                this.RaisePropertyChanged("OracleServerBackupPathLabel");
            }
        }
        public bool Browse
        {
            get
            {
                return this.browse;
            }
            set
            {
                this.browse = value;
                this.RaisePropertyChanged("Browse");
            }
        }

        /// <summary>
        /// Together with IsLocalBackupOnly this selects the backup type: express is checked first
        /// when the suffix is built, local second, and neither flag set means online.
        /// </summary>
        public bool IsBrivedorExpressCloudBackup
        {
            get
            {
                return this._isBrivedorExpressCloudBackup;
            }
            set
            {
                if (this._isBrivedorExpressCloudBackup != value)
                {
                    this._isBrivedorExpressCloudBackup = value;
                    this.RaisePropertyChanged("IsBrivedorExpressCloudBackup");
                }
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification; the drive handlers set it, and
        /// ConfigureDriveLocation uses it to pick which destination to copy.
        /// </summary>
        public bool IsLocalBackupOnly { get; set; }

        public ObservableCollection<EncryptionComboBoxitem> OracleServercomboBoxitems
        {
            get
            {
                return this._OracleServercomboBoxitems;
            }
            set
            {
                if (this._OracleServercomboBoxitems != value)
                {
                    this._OracleServercomboBoxitems = value;
                    this.RaisePropertyChanged("OracleServercomboBoxitems");
                }
            }
        }

        public bool IsOracleServerBackupTab
        {
            get
            {
                return this.isOracleServerBackupTab;
            }
            set
            {
                SetProperty(ref this.isOracleServerBackupTab, value, nameof(IsOracleServerBackupTab));
            }
        }
        /// <summary>
        /// The setter calls ChangeStateOfWindow on every assignment, so setting false raises
        /// WindowStateChanged even when the value was already false.
        /// </summary>
        public bool IsLoadSuccess
        {
            get
            {
                return isLoadSuccess;
            }
            set
            {
                isLoadSuccess = value;
                ChangeStateOfWindow();
            }
        }
        #region Function
        /// <summary>
        /// Only the failure state notifies listeners; assigning true raises nothing.
        /// </summary>
        void ChangeStateOfWindow()
        {
            if (!IsLoadSuccess)
            {
                WindowStateChanged?.Invoke();
            } 
        }
        #endregion
        #endregion



        #region Constructors
        public OracleServerViewModel() : base()
        {
            try
            {
                // The save and delete buttons stay hidden until
                // ConfigureOracleServerBackupControls finds this host's set among the user's saved
                // Oracle sets.
                IsOracleServerDeleteButtonVisible = false;
                IsOracleServerSaveButtonVisible = false;
                IsOracleServerBackupVisible = false;


                OracleBackupDatabases = new ObservableCollection<OracleBackupDatabaseDetail>();
                Browse = true;
                OracleServerBackupPathLabel = LocalizationUtility.GetLocalizationString("LBLBACKUPLOC");

                OracleServerScheduleNowCommand = new RelayCommand(
                    p => this.OracleServerScheduleNowCommandExecute(p),
                    p => true);

                OracleServerBackupFileBrowseCommand = new RelayCommand(
                                             p => this.OracleServerBackupFileBrowseCommandExecute(p),
                                             p => true);

                SaveButtonCommand = new RelayCommand(
                                             p => this.OracleServerSaveButtonCommandExecute(p),
                                             p => true);

                DeleteButtonCommand = new RelayCommand(
                                             p => this.OracleServerDeleteCommandExecute(p),
                                             p => true);

                // Created before the timer is wired, because the timer's Elapsed handler writes
                // into this instance.
                OracleBackupProgressInstance = new ServerBackupProgressViewModel();
                IsProgressTabVisible = false;

                backupElapsed_Stopwatch = new Stopwatch();
                backupElapsed_Timer = new System.Timers.Timer();
                // With no SynchronizingObject set, System.Timers.Timer raises Elapsed on a
                // thread-pool thread, not the UI thread.
                backupElapsed_Timer.Interval = 1000;
                backupElapsed_Timer.Elapsed += BackupElapsed_Timer_Elapsed;
                // Both the advanced-backup command channel and the general TCP wrapper are routed
                // to Instance_MessageReceived, so one handler serves progress messages from either
                // source.
                TCPClientOperations.Instance.AdvanceBackupCommandMessageReceived += new EventHandler<AdvanceBackupResponse>(Instance_MessageReceived);
                DummyProgressValue = 0;
                TCPClientWrapper.Instance.MessageReceived += new MessageReceivedEventHandler(Instance_MessageReceived);
            }
            catch (Exception e)
            {
                // Any exception is only logged, so the view model can be left partly initialized,
                // with later members not yet assigned.
                ObjUtil.Write_UITrace("Error in ServerBackupViewModel.OracleServerViewModel() " + e.Message.ToString());
            }
        }
        /// <summary>
        /// Elapsed tick. Example: StartMillisecond 3,600,000 and a stopwatch reading of 125,000 ms
        /// give 3,725,000 ms, shown as "01:02:05". Hours come from the floor of TotalHours, so a
        /// 25-hour run shows 25 rather than wrapping to 01.
        /// </summary>
        private void BackupElapsed_Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                long fiMillisec = StartMillisecond + backupElapsed_Stopwatch.ElapsedMilliseconds;

                System.TimeSpan fiTimespan = System.TimeSpan.FromMilliseconds(fiMillisec);

                string fiTimeDuration = string.Format("{0:00}:{1:00}:{2:00}", Convert.ToInt32(Math.Floor(fiTimespan.TotalHours)), fiTimespan.Minutes, fiTimespan.Seconds);
                OracleBackupProgressInstance.ElapsedTime = fiTimeDuration;
                // Each tick also forces the progress tab visible, so once the timer is running the
                // tab reappears even if something else hid it.
                IsProgressTabVisible = true;

                DummyProgressValue = DummyProgressValue + 1;

                if (DummyProgressValue > 99)
                {
                    DummyProgressValue = 0;
                }
                // The placeholder value feeds the bar only while no real percentage is shown,
                // which is the case after the start marker hides the percent row.
                if (!OracleBackupProgressInstance.IsProgressPercentVisible)
                    OracleBackupProgressInstance.ProgressBarValue = DummyProgressValue;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handler for BackupViewModelService.IsBackupPaused, which UpdateBkpProgress subscribes.
        /// An argument of false pauses the display; true resumes it. Stopwatch.Stop keeps the
        /// elapsed count, so resuming continues from where the pause left off.
        /// </summary>
        private void Instance_IsBackupPaused(bool isbackupPaused)
        {
            try
            {
                if (!isbackupPaused)
                {
                    backupElapsed_Timer.Stop();
                    backupElapsed_Stopwatch.Stop();
                    string msgpaused = LocalizationUtility.GetLocalizationString("MSG_PROGRESS_PAUSED");
                    string msginprogress = LocalizationUtility.GetLocalizationString("MSG_PROGRESS_IN_PROGRESS");
                    // The swap from in-progress to paused wording only changes the header if it
                    // currently contains the localized in-progress text.
                    OracleBackupProgressInstance.HeaderText = OracleBackupProgressInstance.HeaderText.Replace(msginprogress, msgpaused);
                    OracleBackupProgressInstance.IsBackupPaused = true;
                }
                else
                {
                    backupElapsed_Timer.Start();
                    backupElapsed_Stopwatch.Start();
                    OracleBackupProgressInstance.IsBackupPaused = false;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Deletes the set for the current host and type after a yes/no confirmation. On success it
        /// clears that type's profile keys, empties the path, hides both buttons and then removes
        /// the job.
        /// </summary>
        private void OracleServerDeleteCommandExecute(object o)
        {
            string strBkpsetNme = string.Empty;
            string strBkpSetTypeDisplay = string.Empty;
            try
            {
                if (IsBrivedorExpressCloudBackup)
                {
                    strBkpSetTypeDisplay = "[Express]";
                }
                else if (IsLocalBackupOnly)
                {
                    strBkpSetTypeDisplay = "[Local]";
                }
                else
                {
                    strBkpSetTypeDisplay = string.Empty;

                }

                strBkpsetNme = Constants.ORACLE_BKPSET_NAME;

                // The type suffix is appended to the format pattern itself; it contains brackets
                // but no braces, so formatting is unaffected. Example: host "dbhost" in local mode
                // gives the set constant followed by "(DBHOST_DB)[Local]".
                string stritem = string.Format("{0}({1}_DB)" + strBkpSetTypeDisplay, strBkpsetNme,
                    OracleServerLoginWindowViewModel.OracleServerLoginHostAddress.ToUpper());

                string strMsg = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_BKPSET_DELETE"), stritem);
                bool msgboxresult = BriveDorMessageBoxForm.ShowYesNoDialog(strMsg, PopupType.Warning, MessageBoxServices.WindowType.OracleServer);

                // Answering no leaves the set, the profile keys and the path untouched.
                if (msgboxresult == false)
                    return;
                if (ObjUtil.RemoveBackupSet(stritem, BackupSetType.OracleBkpSet, CurrentUserData.Username))
                {
                    if (IsBrivedorExpressCloudBackup)
                    {
                        // Express mode clears both its drive and path keys; local mode clears its
                        // two keys; online mode has only a path key to clear.
                        ObjUtil.WriteUserProfile(ibLocalpath, @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI, ELMERAIDRIVE, "ORACLE_EXPRESSDRIVE", string.Empty);
                        ObjUtil.WriteUserProfile(ibLocalpath, @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI, ELMERAIDRIVE, "ORACLE_EXPRESSPATH", string.Empty);
                    }
                    else if (IsLocalBackupOnly)
                    {
                        ObjUtil.WriteUserProfile(ibLocalpath, @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI, ELMERAIDRIVE, "ORACLE_LOCALDRIVE", string.Empty);
                        ObjUtil.WriteUserProfile(ibLocalpath, @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI, ELMERAIDRIVE, "ORACLE_LOCALPATH", string.Empty);
                    }
                    else
                    {
                        ObjUtil.WriteUserProfile(ibLocalpath, @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI, ELMERAIDRIVE, "ORACLE_ONLINEPATH", string.Empty);
                    }
                    OracleServerBackupTempPath = string.Empty;



                    IsOracleServerSaveButtonVisible = false;
                    IsOracleServerDeleteButtonVisible = false;
                    // Job removal runs only after RemoveBackupSet has reported success for the
                    // same name.
                    ObjUtil.RemoveBackupJob(stritem, BackupSetType.OracleBkpSet, CurrentUserData.Username);
                }


            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in btnDeleteBkpset_Click.OracleServerDeleteBackupSet() : " + ex.ToString());
            }
        }


        /// <summary>
        /// Shows the success message only when the save returns true; each failure path inside
        /// OracleServerSaveBackupSet shows its own message or logs.
        /// </summary>
        private void OracleServerSaveButtonCommandExecute(object o)
        {
            try
            {
                if (OracleServerSaveBackupSet())
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_BKPSET_SAVE_SUCCESS"), PopupType.Error, MessageBoxServices.WindowType.OracleServer);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in btnDeleteBkpset_Click.OracleServerSaveButtonCommandExecute() : " + ex.ToString());

            }
        }

        /// <summary>
        /// Sets a wait cursor, reads the saved set through ConfigureOracleServerBackupControls and
        /// then queries the database; the finally block restores the cursor even when either step
        /// throws.
        /// </summary>
        public void InitializeOracleServerView()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                ConfigureOracleServerBackupControls();
                LoadOracleBackupDbListview();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace("Error in ServerBackupViewModel.Initialize_OracleServer_View() " + ex.Message.ToString());
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Handles two message kinds. For ProgressResponse, Contents has the form
        /// "&lt;type&gt;::&lt;attributes&gt;": the first segment is the numeric progress type, and
        /// the second is the attribute text passed on to UpdateBkpProgress. For
        /// BackupRestoreResult, it resets the display at the end of a scheduled backup.
        /// </summary>
        public void Instance_MessageReceived(object sender, TCPMessage message)
        {
            try
            {
                if (message is ProgressResponse)
                {
                    try
                    {
                        ProgressResponse progressResponse = (ProgressResponse)message;

                        // A failure notice only hides the progress tab and returns before any
                        // parsing or classification.
                        if (progressResponse.sCalledFrom.Equals("OracleBackupFailed"))
                        {
                            IsProgressTabVisible = false;

                            return; // If backup failed no need to proceed further.
                        }

                        string  Progress_s = progressResponse.Contents;
                        string[] arrCurrProgressMetaInfo = Progress_s.Split(new[] { "::" }, StringSplitOptions.None);

                        if (arrCurrProgressMetaInfo.Length == 0)
                        {
                            ObjUtil.Write_Trace("ERROR: Oracle-Instance_MessageReceived()-Array empty. Contents value:" + Progress_s);
                            return;
                        }

                        // Classification has its own try, so an Int16.Parse failure on a
                        // non-numeric first segment is logged and processing continues with the
                        // last selection unchanged.
                        try
                        {
                            string[] arrBkpProgressMsgTag = Progress_s.Split(new[] { "::" }, StringSplitOptions.None);
                            AttributeDetails objAttDet =
                            ProgressParser.GetAttributeDetailsFromXml(arrBkpProgressMsgTag, "backup");

                            // Express is tested before local, using a set-name prefix, a
                            // case-insensitive "[express]" suffix or the numeric type. Online is
                            // chosen only when the numeric type equals ProgressType.Backup and
                            // neither earlier test matched.
                            if (objAttDet.fBackUpsetName.StartsWith("ExpressBackupSet_") ||
                                objAttDet.fBackUpsetName.ToLowerInvariant().EndsWith("[express]") ||
                                (Int16.Parse(arrBkpProgressMsgTag[0]) == (short)ProgressType.ExpressBackup))
                            {
                                
                                    CurrentOnlineLocalCloudDriveSelection = "Express";
                                
                            }
                            else if (objAttDet.fBackUpsetName.StartsWith("LocalBackupSet_") ||
                               objAttDet.fBackUpsetName.ToLowerInvariant().EndsWith("[local]") ||
                               (Int16.Parse(arrBkpProgressMsgTag[0]) == (short)ProgressType.LocalBackup))
                            {
                                
                                    CurrentOnlineLocalCloudDriveSelection = "Local";
                                
                            }
                            else if (Int16.Parse(arrBkpProgressMsgTag[0]) == (short)ProgressType.Backup)
                            {
                                CurrentOnlineLocalCloudDriveSelection = "Online";
                            }
                        }
                        catch (Exception ex)
                        {
                            ObjUtil.Write_UITrace("Error in OracleBackupViewModel.Instance_MessageReceived.SelectingTheBackuptypeRadioButton: " + ex.Message.ToString());
                        }
                        // Enum.Parse accepts either a member name or a numeric string;
                        // unrecognized text throws and lands in the outer catch below, which logs
                        // it.
                        ProgressType progType = (ProgressType)Enum.Parse(typeof(ProgressType), arrCurrProgressMetaInfo[0]);
                        // A message is accepted when its type is ORACLE_BACKUP or its contents
                        // carry one of the Oracle markers; anything else falls through to the
                        // return with no display change.
                        if (progType == ProgressType.ORACLE_BACKUP ||
                            progressResponse.Contents.Contains(@"OracleProgress") ||
                            progressResponse.Contents.Contains(@"IDORACLEBkset") ||
                            (progType == ProgressType.BACKUP_SUMMARY && progressResponse.Contents.Contains(@"IDORACLEBkset")) ||
                            (progType == ProgressType.BACKUP_SUMMARY && progressResponse.Contents.Contains(@"MSG_ADV_ORACLE_BKPPROG")) ||
                            (progType == ProgressType.LOCAL_BACKUP_SUMMARY && progressResponse.Contents.Contains(@"IDORACLEBkset")) ||
                            (progType == ProgressType.LOCAL_BACKUP_SUMMARY && progressResponse.Contents.Contains(@"MSG_ADV_ORACLE_BKPPROG"))
                           )
                        {
                            if (progType == ProgressType.LOCAL_BACKUP_SUMMARY)
                            {
                                islocalprogress = true;
                            }
                            else
                            {
                                islocalprogress = false;
                            }

                            bool bIsDataSendInProgress = false;
                            string strCurrBackupSetName = "";
                            // The current set name comes from the shared ini. The flag ends up
                            // false for names ending in "[local]" or "[express]" after trimming
                            // and lower-casing, and true for every other name, including an empty
                            // one.
                            ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetAppDataPath() + IBCOMMON + @"\", IBWININI,
                             ELMERAIDRIVE, "ExchangeCurrBackupSetName", ref strCurrBackupSetName);
                            if (strCurrBackupSetName.Trim().ToLowerInvariant().EndsWith("[local]")
                                || strCurrBackupSetName.Trim().ToLowerInvariant().EndsWith("[express]"))
                                bIsDataSendInProgress = false;
                            else
                                bIsDataSendInProgress = true;

                            // A second filter: archive phases, Oracle-marked contents, or a plain
                            // Backup operation that is not a disk-image or system-image message.
                            if ((progressResponse.OpType == OpType.ArchiveBackup) ||
                                progressResponse.Contents.Contains(@"OracleProgress") ||
                                progressResponse.Contents.Contains(@"IDORACLEBkset") ||
                                (progressResponse.OpType == OpType.Backup &&
                                !progressResponse.Contents.Contains(@"IDDiskImageBkset") &&
                                !progressResponse.Contents.Contains(@"IDSystemImageBkset") &&
                                !progressResponse.Contents.Contains(@"Disk Image local backup is in progress")))

                            {
                                string strReqdResp = "";
                                string strReqdPt = "";
                                ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetAppDataPath() + IBCOMMON + @"\" + CurrentUserData.Username + @"\", IBWINSERVERINI,
                             ELMERAIDRIVE, "PAUSEBACKUP", ref strReqdResp);
                                ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetAppDataPath() + IBCOMMON + @"\", IBWININI,
                               ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref strReqdPt);

                                ObjUtil.Write_Trace(string.Format("INFO: Instance_MessageReceived - opType {0}", progressResponse.OpType));

                                // Indexing the second segment throws when Contents has no "::"
                                // separator; the outer catch then logs the error and returns.
                                UpdateBkpProgress(progressResponse, arrCurrProgressMetaInfo[1], bIsDataSendInProgress, progressResponse.OpType, strCurrBackupSetName);
                            }
                        }
                        return;
                    }
                    catch (ObjectDisposedException objEx)
                    {
                        return;
                    }
                    catch (Exception objEx)
                    {
                        if (ObjUtil != null)
                        {
                            ObjUtil.Write_Trace(@"Error on receiving Oracle backup progress response " + objEx.ToString());
                        }
                        return;
                    }
                }

                // Any BackupRestoreResult clears the cached response; the rest of the reset runs
                // only for scheduled backups whose OpType matches Backup in a case-insensitive
                // comparison.
                if (message is BackupRestoreResult)
                {
                    BackupRestoreResult brResult = (BackupRestoreResult)message;
                    string backuptype = "";
                    cachedresponse = null;

                    ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetAppDataPath() + IBCOMMON + @"\", IBWININI,
                                    ELMERAIDRIVE, "AppProfileUser", ref backuptype);
                    if ((string.Compare(brResult.OpType, OpType.Backup.ToString(), true) == 0) && brResult.IsSchedule)
                    {
                        // Stops and zeroes the stopwatch and the timer, resets the progress view
                        // and the placeholder, and removes the pause handler that
                        // UpdateBkpProgress subscribes.
                        IsProgressTabVisible = false;
                        OracleBackupProgressInstance.IsPauseVisible = false;
                        backupElapsed_Stopwatch.Stop();
                        backupElapsed_Stopwatch.Reset();
                        backupElapsed_Timer.Stop();
                        OracleBackupProgressInstance.ProgressReset(true);
                        DummyProgressValue = 0;
                        OracleBackupProgressInstance.ShowConnecting = false;
                        BriveDor.ViewModels.ViewModelServices.BackupViewModelService.Instance.IsBackupPaused -= Instance_IsBackupPaused;
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in Instance_MessageReceived: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Pulls quoted attribute values from the progress text by their prefix, such as desc=" or
        /// totpers=". Oracle-marked text uses completedfiles and remainingfiles; other text uses
        /// backedupFilesCount and remainingFilesCount and also sets FileName. The totrfsize value
        /// is stored in fTottrfrate. Any exception returns null.
        /// </summary>
        private SQLParserResponse Parse(string content)
        {
            try
            {
                SQLParserResponse objSQLParserResponse = new SQLParserResponse();
                objSQLParserResponse.ProgressStatus = Util.GetAttributeValue("desc=\"", content);
                objSQLParserResponse.ProgressPercentage = Util.GetAttributeValue("totpers=\"", content);
                objSQLParserResponse.TotElapsedTime = Util.GetAttributeValue("telapse=\"", content);
                objSQLParserResponse.TotTimeLeft = Util.GetAttributeValue("tleft=\"", content);
                if (content.Contains(@"OracleProgress"))
                {
                    objSQLParserResponse.CompletedFiles = Util.GetAttributeValue("completedfiles=\"", content);
                    objSQLParserResponse.RemainingFiles = Util.GetAttributeValue("remainingfiles=\"", content);
                    objSQLParserResponse.fCumSize = Util.GetAttributeValue("cumsize=\"", content);
                    objSQLParserResponse.fTottrfrate = Util.GetAttributeValue("totrfsize=\"", content);
                }
                else
                {
                    // The inner catch keeps any fields already read, so a partial response is
                    // returned instead of null.
                    try
                    {
                        objSQLParserResponse.CompletedFiles = Util.GetAttributeValue("backedupFilesCount=\"", content);
                        objSQLParserResponse.RemainingFiles = Util.GetAttributeValue("remainingFilesCount=\"", content);
                        objSQLParserResponse.FileName = Util.GetAttributeValue("fname=\"", content);
                        objSQLParserResponse.fTottrfrate = Util.GetAttributeValue("totrfsize=\"", content);
                        objSQLParserResponse.fCumSize = Util.GetAttributeValue("cumsize=\"", content);
                    }
                    catch
                    {

                    }
                }
                return objSQLParserResponse;
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps progress into two halves. The temporary or archive phase shows half its percentage,
        /// for example 40 shown as 20%. The Oracle set phase shows 50 plus half when isLocalBkpset
        /// is true, for example 60 shown as 80%, and the raw percentage otherwise. Every exception
        /// is swallowed by the outer catch.
        /// </summary>
        private void UpdateBkpProgress(ProgressResponse response, string strMsgArr, bool bIsOnlineOrExpress, OpType opType, string strCurrBkpSetName)
        {
            try
            {
                // The start marker resets the view and restarts the stopwatch and timer from zero;
                // hiding the percent row lets the timer drive the placeholder bar until real
                // figures arrive.
                if (response.Contents.Contains(@"MSG_ADV_ORACLE_BKPPROG"))
                {
                    OracleBackupProgressInstance.ProgressReset(true);
                    backupElapsed_Stopwatch.Reset();
                    backupElapsed_Stopwatch.Start();
                    backupElapsed_Timer.Start();
                
                    OracleBackupProgressInstance.HeaderText = MKeys.MSG_SERVERBACKUPTEMPPROGRESS;
                    StartMillisecond = 0;
                    OracleBackupProgressInstance.IsCompletedRemainingFilesVisible = false;
                    OracleBackupProgressInstance.IsEstimatedTimeLeftVisible = false;
                    OracleBackupProgressInstance.IsProgressPercentVisible = false;
                    OracleBackupProgressInstance.IsRemainingFilesVisible = false;
                    OracleBackupProgressInstance.IsElapsedTimeVisible = false;
                    OracleBackupProgressInstance.FileName = "";
                }


                // Only messages for the signed-in user are shown, compared case-insensitively
                // against the trimmed local user name.
                if (string.Compare(response.UserName, CurrentUserData.Username.Trim(), true) == 0)
                {
                    string strCurrProgMsg = strMsgArr;
                    SQLParserResponse spResponse = Parse(strCurrProgMsg);
                    bool isLocalBkpset = false;
                    // Neither the set marker nor the start marker is present, so this is the
                    // temporary-copy phase.
                    if (response.Contents.Contains(@"IDORACLEBkset") == false &&
                        response.Contents.Contains(@"MSG_ADV_ORACLE_BKPPROG") == false)
                    {
                        // Seeds the elapsed display from the server only when the timer is not
                        // already running. Example: telapse "01:02:05" gives 3,600,000 + 120,000 +
                        // 5,000 = 3,725,000 ms. The value must have three colon-separated parts,
                        // or the parse throws into the outer catch.
                        if (!backupElapsed_Timer.Enabled && spResponse != null && !string.IsNullOrEmpty(spResponse.TotElapsedTime))
                        {
                            string[] strTimeArr = spResponse.TotElapsedTime.Split(new char[] { ':' });
                            long totalMillisec11 = 0;
                            totalMillisec11 = long.Parse(strTimeArr[0]) * 3600 * 1000 + long.Parse(strTimeArr[1]) * 60 * 1000 + long.Parse(strTimeArr[2]) * 1000;
                            string currTimeElapsed = "";
                            ObjUtil.ReadUserServerProfile(response.UserName, "DISKIMAGETIMEELAPSED", ref currTimeElapsed);
                            if (!string.IsNullOrEmpty(currTimeElapsed))
                            {
                                string[] strCurrTimeArr = currTimeElapsed.Split(new char[] { ':' });
                                long currTimeElapsedMillisec =
                                long.Parse(strCurrTimeArr[0]) * 3600 * 1000 + long.Parse(strCurrTimeArr[1]) * 60 * 1000 + long.Parse(strCurrTimeArr[2]) * 1000;
                            }
                            StartMillisecond = totalMillisec11;
                            backupElapsed_Timer.Start();
                            backupElapsed_Stopwatch.Reset();
                            backupElapsed_Stopwatch.Start();
                        }
                        if (response.OpType == OpType.ArchiveBackup)
                        {
                           
                                if (bIsOnlineOrExpress)
                                {
                                    isLocalBkpset = true;
                                }
                            
                        }

                        // A cached response is kept and flagged so it can be told apart from live
                        // updates.
                        if (response.IsCached == true)
                        {
                            cachedresponse = response;
                            bcachedresponserecieved = true;
                        }
                        OracleBackupProgressInstance.IsCompletedRemainingFilesVisible = true;
                        OracleBackupProgressInstance.IsEstimatedTimeLeftVisible = true;
                        OracleBackupProgressInstance.IsProgressPercentVisible = true;
                        OracleBackupProgressInstance.IsRemainingFilesVisible = true;
                        OracleBackupProgressInstance.IsElapsedTimeVisible = true;
                        // The temporary phase fills only the first half of the bar; a null parse
                        // result or an empty percentage throws here into the outer catch.
                        OracleBackupProgressInstance.ProgressBarValue = int.Parse(spResponse.ProgressPercentage) / 2;
                        OracleBackupProgressInstance.ProgressPercent = Convert.ToString(int.Parse(spResponse.ProgressPercentage) / 2) + "%";
                        IsProgressTabVisible = true;
                        OracleBackupProgressInstance.HeaderText = MKeys.MSG_SERVERBACKUPTEMPPROGRESS;
                    }
                    else if ((response.OpType == OpType.Backup) && response.Contents.Contains(@"IDORACLEBkset"))
                    {
                        OracleBackupProgressInstance.IsCompletedRemainingFilesVisible = true;
                        OracleBackupProgressInstance.IsEstimatedTimeLeftVisible = true;
                        OracleBackupProgressInstance.IsProgressPercentVisible = true;
                        OracleBackupProgressInstance.IsRemainingFilesVisible = true;
                        OracleBackupProgressInstance.IsElapsedTimeVisible = true;
                        OracleBackupProgressInstance.IsPauseVisible = true;
                        // Unsubscribing before subscribing keeps exactly one pause handler
                        // registered, however many progress messages arrive.
                        BriveDor.ViewModels.ViewModelServices.BackupViewModelService.Instance.IsBackupPaused -= Instance_IsBackupPaused;
                        BriveDor.ViewModels.ViewModelServices.BackupViewModelService.Instance.IsBackupPaused += Instance_IsBackupPaused;

                        string strIsSchBkp = string.Empty;
                        // When the scheduled-pause flag reads "1", the elapsed clock is seeded but
                        // not started here.
                        ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetAppDataPath() + IBCOMMON + @"\", IBWININI,
                         ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref strIsSchBkp);

                        if (!backupElapsed_Timer.Enabled && spResponse != null && !string.IsNullOrEmpty(spResponse.TotElapsedTime))
                        {
                            string[] strTimeArr = spResponse.TotElapsedTime.Split(new char[] { ':' });
                            long totalMillisec11 = 0;
                            long currTimeElapsedMillisec = 0;
                            totalMillisec11 = long.Parse(strTimeArr[0]) * 3600 * 1000 + long.Parse(strTimeArr[1]) * 60 * 1000 + long.Parse(strTimeArr[2]) * 1000;
                            string currTimeElapsed = "";
                            ObjUtil.ReadUserServerProfile(response.UserName, "DISKIMAGETIMEELAPSED", ref currTimeElapsed);
                            if (!string.IsNullOrEmpty(currTimeElapsed))
                            {
                                string[] strCurrTimeArr = currTimeElapsed.Split(new char[] { ':' });
                                currTimeElapsedMillisec =
                                long.Parse(strCurrTimeArr[0]) * 3600 * 1000 + long.Parse(strCurrTimeArr[1]) * 60 * 1000 + long.Parse(strCurrTimeArr[2]) * 1000;
                            }
                            // With bPauseBackup set, the stored elapsed time is added. Example: a
                            // server value of 00:10:00 plus a stored 00:05:00 gives 900,000 ms.
                            if (bPauseBackup)
                            {
                                StartMillisecond = totalMillisec11 + currTimeElapsedMillisec;
                            }
                            else
                            {
                                StartMillisecond = totalMillisec11;
                            }

                            if (strIsSchBkp != "1")
                            {
                                backupElapsed_Timer.Start();
                                backupElapsed_Stopwatch.Reset();
                                backupElapsed_Stopwatch.Start();
                            }

                        }
                        // This branch already requires OpType.Backup, whose name contains
                        // "Backup", so isLocalBkpset ends up equal to bIsOnlineOrExpress.
                        if (response.OpType.ToString().Contains("Backup"))
                        {
                            
                            

                                if (bIsOnlineOrExpress)
                                {
                                    isLocalBkpset = true;
                                }
                            
                        }

                        if (response.IsCached == true)
                        {
                            cachedresponse = response;
                            bcachedresponserecieved = true;
                        }

                        if (isLocalBkpset)
                        {

                            // The header follows the selection set by the classification step; any
                            // value other than "Local" or "Express" gets the online wording.
                            if (CurrentOnlineLocalCloudDriveSelection.Equals("Local"))
                            {
                                OracleBackupProgressInstance.HeaderText = MKeys.MSG_SERVERBACKUPLOCALPROGRESS;
                            }
                            else if (CurrentOnlineLocalCloudDriveSelection.Equals("Express"))
                            {
                                OracleBackupProgressInstance.HeaderText = MKeys.MSG_SERVERBACKUPEXPRESSPROGRESS;
                            }
                            else
                            {
                                OracleBackupProgressInstance.HeaderText = MKeys.MSG_SERVERBACKUPONLINEPROGRESS;
                            }

                            if (!string.IsNullOrEmpty(spResponse.ProgressPercentage))
                            {
                                // Second half of the bar, for example 60 percent reported gives 50
                                // + 30 = 80.
                                OracleBackupProgressInstance.ProgressBarValue = 50 + int.Parse(spResponse.ProgressPercentage) / 2;
                            }
                            OracleBackupProgressInstance.ProgressPercent = Convert.ToString(50 + int.Parse(spResponse.ProgressPercentage) / 2) + "%";
                        }
                        else
                        {
                            // Without the two-phase flag the reported percentage is shown
                            // unscaled.
                            OracleBackupProgressInstance.ProgressBarValue = int.Parse(spResponse.ProgressPercentage);
                            OracleBackupProgressInstance.ProgressPercent = Convert.ToString(int.Parse(spResponse.ProgressPercentage)) + "%";
                        }
                    }
                    if (!string.IsNullOrEmpty(spResponse.TotTimeLeft))
                    {
                        OracleBackupProgressInstance.EstimatedTimeLeft = spResponse.TotTimeLeft;
                    }
                    // Archive messages put the header back to the temporary-phase wording,
                    // overriding any header chosen above.
                    if (response.OpType == OpType.ArchiveBackup)
                    {
                        OracleBackupProgressInstance.HeaderText = MKeys.MSG_SERVERBACKUPTEMPPROGRESS;
                    }
                    OracleBackupProgressInstance.FileName = spResponse.FileName;
                    OracleBackupProgressInstance.EstimatedTimeLeft = spResponse.TotTimeLeft;
                    try
                    {
                        // Remaining size is the total minus the cumulative size, with empty values
                        // treated as 0. Example: totrfsize 1000 and cumsize 400 leave 600 bytes,
                        // which are then formatted.
                        Int64 remsize = Convert.ToInt64(string.IsNullOrEmpty(spResponse.fTottrfrate) ? "0" : spResponse.fTottrfrate) - Convert.ToInt64(string.IsNullOrEmpty(spResponse.fCumSize) ? "0" : spResponse.fCumSize);
                        if (!string.IsNullOrEmpty(spResponse.CompletedFiles))
                        {
                            // Completed files are shown as a count followed by the formatted
                            // cumulative size in parentheses.
                            OracleBackupProgressInstance.CompletedFiles = Convert.ToString(int.Parse(spResponse.CompletedFiles)) + " (" + FormatSize(string.IsNullOrEmpty(spResponse.fCumSize) ? "0" : spResponse.fCumSize) + ")";
                        }
                        if (!string.IsNullOrEmpty(spResponse.RemainingFiles))
                        {
                            OracleBackupProgressInstance.RemainingFiles = Convert.ToString(int.Parse(spResponse.RemainingFiles)) + " (" + FormatSize(Convert.ToString(remsize)) + ")";
                        }
                    }
                    catch (Exception e)
                    {
                        ObjUtil.Write_Trace($"Exception in UpdateBkpProgress() {e}");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Converts the text through Util.ConvertToType to a 64-bit value and formats it with
        /// Util.FormatSize; any failure returns "0".
        /// </summary>
        private string FormatSize(string bytes)
        {
            try
            {
                return Util.FormatSize(long.Parse(Util.ConvertToType("int64", bytes))).ToString();
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Asks OracleInstance for the database status through ref outputs. An error message or
        /// NOARCHIVELOG mode shows a popup and sets IsLoadSuccess false, which raises
        /// WindowStateChanged. Otherwise the list is replaced with one entry and IsLoadSuccess
        /// becomes true.
        /// </summary>
        public void LoadOracleBackupDbListview()
        {
            ObjUtil.Write_Trace("Enterred LoadOracleBackupDbListview()");
            try
            {
                string databaseName = string.Empty;
                string logMode = string.Empty;
                string logArchiveDest = string.Empty;
                string size = string.Empty;
                string dbId = string.Empty;
                string errorMsg = string.Empty;

                // With no OracleInstance every output stays empty, so the method reaches
                // IsLoadSuccess true with the list unchanged.
                if (OracleServerLoginWindowViewModel.OracleInstance != null)
                {
                    ObjUtil.Write_Trace($"Running DatabaseStatus()");
                    OracleServerLoginWindowViewModel.OracleInstance.DatabaseStatus(OracleServerLoginWindowViewModel.OracleServerLoginUserName, OracleServerLoginWindowViewModel.OraclePassword,
                          OracleServerLoginWindowViewModel.OracleServerLoginHostAddress.ToUpper(), ref databaseName, ref dbId, ref size, ref logMode, ref logArchiveDest, ref errorMsg);
                }

                if (!string.IsNullOrEmpty(errorMsg))
                {
                    ObjUtil.Write_Trace($"Error in DatabaseStatus: {errorMsg}");
                    BriveDorMessageBoxForm.Show(errorMsg, PopupType.Error, MessageBoxServices.WindowType.OracleServer);
                    IsLoadSuccess = false;
                    return;
                }

                if (logMode != string.Empty)
                {
                    // "NOARCHIVELOG" is not a substring of "ARCHIVELOG", so only databases outside
                    // archive-log mode are refused.
                    if (logMode.Contains("NOARCHIVELOG"))
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ORC_ARCHIVELOGERROR"), PopupType.Error, MessageBoxServices.WindowType.OracleServer);
                        IsLoadSuccess = false;
                        return;
                    }
                    OracleBackupDatabases.Clear();
                    OracleBackupDatabaseDetail objOracleBackupDatabaseDetail = new OracleBackupDatabaseDetail() { Name = databaseName, LogMode = logMode, DBID = dbId };
                    OracleBackupDatabases.Add(objOracleBackupDatabaseDetail);
                }
                IsLoadSuccess = true;
            }
            catch (Exception ex)
            {

                // An exception is only logged; IsLoadSuccess keeps whatever value it held before
                // the call.
                ObjUtil.Write_Trace($" Error in ServerBackupViewModel.LoadOracleBackupDbListview() : {ex.Message.ToString()}");
            }
        }

        /// <summary>
        /// Online-mode handler: clears the local and express flags on both the sender and this view
        /// model, and then loads the saved online path.
        /// </summary>
        public void ConfigureOnlineBackupControls(object sender, EventArgs e)
        {
            (sender as OnlineLocalCloudDriveSelectionViewModel).IsLocalCloudBackup = false; ;
            (sender as OnlineLocalCloudDriveSelectionViewModel).IsBrivedorExpressCloudBackup = false;

            IsLocalBackupOnly = false;
            IsBrivedorExpressCloudBackup = false;

            string sPath = string.Empty;

            OracleServerBackupPathLabel = LocalizationUtility.GetLocalizedMessage("LBL_ORA_LOCAL_ENC_BKP_PATH");

            Browse = true;

            ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetLocalPath(), @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI,
               ELMERAIDRIVE, "ORACLE_ONLINEPATH", ref sPath);
            OracleServerBackupTempPath = sPath;
            OracleServerBackupPathLabel = LocalizationUtility.GetLocalizedMessage("LBL_ORA_LOCAL_ENC_BKP_PATH");
        }

        /// <summary>
        /// Validates in order: path non-empty, drive ready, database list non-empty. It then writes
        /// the type's profile keys, registers the set XML, and writes "&lt;set
        /// file&gt;_bkpdata.txt" as Unicode in the user's folder. It returns true only when every
        /// step succeeds.
        /// </summary>
        public bool OracleServerSaveBackupSet()
        {
            string strBkpSetType = string.Empty;
            string strBkpSetTypeDisplay = string.Empty;
            try
            {

                if (string.IsNullOrEmpty(OracleServerBackupTempPath))
                {

                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ORC_BKPFOLDEREMPTY"),
                        PopupType.Error, MessageBoxServices.WindowType.OracleServer);
                    return false;
                }
                if (!Util.IsDriveReady(OracleServerBackupTempPath))
                {
                    // The popup quotes the first three characters of the path as the drive, for
                    // example "D:\" from "D:\OraBackup".
                    BriveDorMessageBoxForm.Show(string.Format(LocalizationUtility.GetLocalizedMessage("DISKIMG_SEL_DRIVE_NOT_READY"),
                        OracleServerBackupTempPath.Substring(0, 3)),
                         PopupType.Error, MessageBoxServices.WindowType.OracleServer);
                    return false;
                }

                // An empty database list returns false without any message.
                if (OracleBackupDatabases.Count <= 0)
                    return false;


                strBkpSetType = Constants.ORACLE_BKPSET_NAME;
                if (IsBrivedorExpressCloudBackup)
                {
                    strBkpSetTypeDisplay = "[Express]";
                    ObjUtil.WriteUserProfile(ibLocalpath, @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI,
                 ELMERAIDRIVE, "ORACLE_EXPRESSDRIVE", driveLocation);
                    ObjUtil.WriteUserProfile(ibLocalpath, @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI,
                   ELMERAIDRIVE, "ORACLE_EXPRESSPATH", OracleServerBackupTempPath.Trim());
                    // The express and local branches each also write an encryption key with a
                    // fixed value; unlike the other writes, this one passes the directory and the
                    // file name separately.
                    ObjUtil.WriteUserProfile(IDComponent.Utility.Util.GetLocalPath() + "\\" + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, @"OracleExpressEnc", @"2");
                }
                else if (IsLocalBackupOnly)
                {
                    strBkpSetTypeDisplay = "[Local]";
                    ObjUtil.WriteUserProfile(ibLocalpath, @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI,
                 ELMERAIDRIVE, "ORACLE_LOCALDRIVE", driveLocation);
                    ObjUtil.WriteUserProfile(ibLocalpath, @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI,
                   ELMERAIDRIVE, "ORACLE_LOCALPATH", OracleServerBackupTempPath.Trim());
                    ObjUtil.WriteUserProfile(IDComponent.Utility.Util.GetLocalPath() + "\\" + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, @"OracleLocalEnc", @"1");
                }
                else
                {
                    ObjUtil.WriteUserProfile(ibLocalpath, @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI,
                 ELMERAIDRIVE, "ORACLE_ONLINEPATH", OracleServerBackupTempPath.Trim());
                    strBkpSetTypeDisplay = string.Empty;
                }
                // Collects the names of the databases listed by the load step, which is one name
                // after a successful load.
                List<string> lstOracleInstances = OracleBackupDatabases.Cast<OracleBackupDatabaseDetail>().Select(lstItem => lstItem.Name).ToList();

                // The data file is built as Server=, Username=, Password= (passed through
                // Util.EncryptPwd) and LocalPath= lines, followed by one database name per line,
                // joined with CRLF.
                string strTemp = string.Format("Server={0}", OracleServerLoginWindowViewModel.OracleServerLoginHostAddress);
                strTemp = string.Format("{0}\r\nUsername={1}", strTemp, OracleServerLoginWindowViewModel.OracleServerLoginUserName);
                strTemp = string.Format("{0}\r\nPassword={1}", strTemp, Util.EncryptPwd(OracleServerLoginWindowViewModel.OraclePassword));
                strTemp = string.Format("{0}\r\nLocalPath={1}", strTemp, OracleServerBackupTempPath.Trim());
                strTemp = string.Format("{0}\r\n{1}", strTemp, string.Join(System.Environment.NewLine, lstOracleInstances));


                // The set name is built the same way as in delete, schedule and configure, so all
                // of them address the same set.
                if (ObjUtil.WriteBackupSetXML(string.Format("{0}({1}_DB)" + strBkpSetTypeDisplay, strBkpSetType, OracleServerLoginWindowViewModel.OracleServerLoginHostAddress.ToUpper()),
                    CurrentUserData.Username, BackupSetType.OracleBkpSet))
                {
                    string strBkpsetFileName = ObjUtil.GetBackupsetFilename(string.Format("{0}({1}_DB)" + strBkpSetTypeDisplay, strBkpSetType, OracleServerLoginWindowViewModel.OracleServerLoginHostAddress.ToUpper()), CurrentUserData.Username);
                    if (!ObjUtil.WriteFile(string.Format(@"{0}\{1}\{2}\", Util.GetAppDataPath(),
                        IBCOMMON, CurrentUserData.Username), strBkpsetFileName + "_bkpdata.txt", strTemp, System.Text.Encoding.Unicode, false))
                    {
                        // A failed data-file write returns false, but the set XML written just
                        // before it stays registered.
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_BKPSET_ERROR"), PopupType.Error, MessageBoxServices.WindowType.OracleServer);
                        return false;
                    }
                }
                else
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_BKPSET_ERROR"), PopupType.Error, MessageBoxServices.WindowType.OracleServer);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in OracleServerViewModel.OracleServerSaveBackupSet() : " + ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Express-mode handler: clears the online and local flags on the sender and sets express
        /// here. The drive comes from ORACLE_EXPRESSDRIVE, or from PortableDrive under the
        /// application path when that is empty, and the path from ORACLE_EXPRESSPATH.
        /// </summary>
        public void ConfigureExpressCloudDriveControls(object sender, EventArgs e)
        {
            try
            {
                (sender as OnlineLocalCloudDriveSelectionViewModel).IsOnlineCloudBackup = false;
                (sender as OnlineLocalCloudDriveSelectionViewModel).IsLocalCloudBackup = false;
                OnlineLocalCloudDriveSelectionViewModel objOnlineLocalCloudDriveSelectionViewModel = (sender as OnlineLocalCloudDriveSelectionViewModel);
                IsBrivedorExpressCloudBackup = true;
                IsLocalBackupOnly = false;

                string sPath = string.Empty;
                ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetLocalPath(), @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI,
                ELMERAIDRIVE, "ORACLE_EXPRESSDRIVE", ref sDrive);
                if (string.IsNullOrEmpty(sDrive))
                {
                    ObjUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                    ELMERAIDRIVE, "PortableDrive", ref sDrive);
                }
                // Pushing the drive back to the sender lets its destination field show the stored
                // express drive.
                objOnlineLocalCloudDriveSelectionViewModel.ExpressBackupDestination = sDrive;
                ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetLocalPath(), @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI,
                ELMERAIDRIVE, "ORACLE_EXPRESSPATH", ref sPath);
                OracleServerBackupTempPath = sPath;
                OracleServerBackupPathLabel = LocalizationUtility.GetLocalizedMessage("LBL_ORA_LOCAL_ENC_BKP_PATH");
                Browse = true;
            }
            catch
            {
                ObjUtil.Write_UITrace("Error in OracleServerViewModel.ConfigureLocalBackUpControls()");
            }
        }

        /// <summary>
        /// Saves first and opens the scheduler only when the save succeeds, passing the same set
        /// name the save wrote.
        /// </summary>
        private void OracleServerScheduleNowCommandExecute(object o)
        {
            try
            {
                if (OracleServerSaveBackupSet())
                {
                    string strBkpsetNme = Constants.ORACLE_BKPSET_NAME;
                    string strBkpSetTypeDisplay = string.Empty;
                    if (IsBrivedorExpressCloudBackup)
                    {
                        strBkpSetTypeDisplay = "[Express]";
                    }
                    else if (IsLocalBackupOnly)
                    {
                        strBkpSetTypeDisplay = "[Local]";
                    }
                    strBkpsetNme = string.Format("{0}({1}_DB)" + strBkpSetTypeDisplay, strBkpsetNme,
                    OracleServerLoginWindowViewModel.OracleServerLoginHostAddress.ToUpper());
                    ViewModelService.Instance.SetSchedulerVisibility(true, strBkpsetNme);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace($"Error in OracleServerViewModel.OracleServerScheduleNowCommandExecute : {ex.Message.ToString()}");
            }
        }
        /// <summary>
        /// Returns true for paths beginning with a double backslash, such as "\\srv\share", and for
        /// drives whose DriveInfo type is Network. Blank paths, local drives such as "C:\data", and
        /// any exception give false.
        /// </summary>
        private bool IsNetworkOrUNCPath(string path)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(path)) return false;
                // UNC path starts with "\\"
                if (path.StartsWith(@"\\")) return true;
                // Get root drive
                string root = Path.GetPathRoot(path);
                if (!string.IsNullOrWhiteSpace(root) && new DriveInfo(root).DriveType == DriveType.Network) return true;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Assigns whatever GetSelectedPath returns: cancelling keeps the current path, and a
        /// rejected network path clears it to an empty string.
        /// </summary>
        private void OracleServerBackupFileBrowseCommandExecute(object o)
        {
             string result1 = LocalizationUtility.GetLocalizationString("MSG_SEL_LOCAL_DIR");
            string result = GetSelectedPath(result1, o);
            OracleServerBackupTempPath = result;
        }

        /// <summary>
        /// Returns the selected path from tree view window.
        /// <param name="title">Title for tree view window.</param>
        /// <param name="obj">Calling object sender.</param>
        /// <returns>Path as string.</returns>
        /// </summary>
        private string GetSelectedPath(string title, object obj)
        {
            try
            {
                TreeViewWindow objValidation = new TreeViewWindow(title, string.Empty, false, false, false, null, FolderSelectionType.BrowseForFolder);
                UserControl userControl = obj as UserControl;
                // The owner window is found from the UserControl passed as the command parameter
                // and is disabled while the tree dialog is shown.
                objValidation.Owner = (Window)Window.GetWindow(userControl);
                objValidation.Owner.IsEnabled = false;
                // The nullable result is read with .Value, and the selection is only used when the
                // dialog returned true and an item is selected.
                var showDialog = objValidation.ShowDialog().Value;
                if (showDialog && objValidation.CustomTree.treeView.SelectedItem != null)
                {
                    string path = (objValidation.CustomTree.treeView.SelectedItem as DirectoryNodeViewModel).FullPath;
                    // A selected node with a blank full path keeps the current path.
                    if (string.IsNullOrWhiteSpace(path)) return OracleServerBackupTempPath;

                    if (IsNetworkOrUNCPath(path))
                    {
                        BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ORC_UNC"), PopupType.Error, MessageBoxServices.WindowType.OracleServer);
                        // Network and UNC folders are refused with a popup, and an empty string is
                        // returned so the caller clears the path.
                        return "";
                    }
                    else
                        return path;
                }
                return OracleServerBackupTempPath;
            }
            catch (Exception ex)
            {
                string exceptionMessage = "Location: " + GetType().Name + "." + MethodBase.GetCurrentMethod().Name + ". Error: " + ex.ToString();
                ObjUtil.Write_UITrace(exceptionMessage);
                // Any exception is logged and an empty string is returned, which also clears the
                // path in the caller.
                return string.Empty;
            }
        }
        #region ConfigureControls
        /// <summary>
        /// Rebuilds the set name for the current host and type, copies the stored LocalPath into
        /// both path fields when the set has one, and shows the save and delete buttons only when
        /// that name appears among the user's Oracle sets.
        /// </summary>
        public void ConfigureOracleServerBackupControls()
        {
            ObjUtil.Write_Trace("Enterred ConfigureOracleServerBackupControls()");
            try
            {
                string SQLAccType = string.Empty;
                // The saved set carries the "[Express]" or "[Local]" suffix of its type, as OracleServerSaveBackupSet names it.
                string exchDBPath = IsBrivedorExpressCloudBackup ? "[Express]" : IsLocalBackupOnly ? "[Local]" : string.Empty;

                ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetAppDataPath() + IBCOMMON + "\\" +
                     CurrentUserData.Username?.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE,
                     "ACCTYPE", ref SQLAccType);

                Hashtable mySQLBackupsetContent = ObjUtil.GetSQLBackupsetContent(CurrentUserData.Username,
                    string.Format("{0}({1}_DB)" + exchDBPath, Constants.ORACLE_BKPSET_NAME, OracleServerLoginWindowViewModel.OracleServerLoginHostAddress.ToUpper()));

                // A missing set or a set without LocalPath leaves the current path as it is.
                if (mySQLBackupsetContent != null && mySQLBackupsetContent.Count > 0 && mySQLBackupsetContent["LocalPath"] != null)
                {
                    OracleServerBackupTempPath = mySQLBackupsetContent["LocalPath"].ToString();
                    strTempBackupLocation = OracleServerBackupTempPath.Trim();
                }

                List<string> bkpset = new List<string>();
                int iBkpSetType = Convert.ToInt32(BackupSetType.OracleBkpSet);
                ObjUtil.ReadXMLBackupset(CurrentUserData.Username, ref bkpset, iBkpSetType);
                // Membership is an exact string match, so the type suffix and the upper-cased host
                // must both match what the save wrote.
                if (bkpset.Count > 0 && bkpset.Contains(string.Format("{0}({1}_DB)" + exchDBPath, Constants.ORACLE_BKPSET_NAME,
                    OracleServerLoginWindowViewModel.OracleServerLoginHostAddress.ToUpper())))
                {

                    IsOracleServerSaveButtonVisible = true;
                    IsOracleServerDeleteButtonVisible = true;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_Trace("Error in OracleServerViewModel.ConfigureOracleServerBackupControls :" + ex.ToString());
            }
        }

        /// <summary>
        /// Local-mode handler: clears the express and online flags and sets local. The path comes
        /// from ORACLE_LOCALPATH. The drive comes from ORACLE_LOCALDRIVE, then LocalPortableDrive,
        /// then PortableDrive, each fallback tried only when the previous value is empty.
        /// </summary>
        internal void ConfigureLocalCloudDriveControls(object sender, EventArgs e)
        {
            try
            {
                (sender as OnlineLocalCloudDriveSelectionViewModel).IsBrivedorExpressCloudBackup = false;
                (sender as OnlineLocalCloudDriveSelectionViewModel).IsOnlineCloudBackup = false;
                OnlineLocalCloudDriveSelectionViewModel objOnlineLocalCloudDriveSelectionViewModel = (sender as OnlineLocalCloudDriveSelectionViewModel);
                IsBrivedorExpressCloudBackup = false;
                IsLocalBackupOnly = true;

                string sPath = string.Empty;
                ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetLocalPath(), @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI,
               ELMERAIDRIVE, "ORACLE_LOCALPATH", ref sPath);
                OracleServerBackupTempPath = sPath;

                ObjUtil.ReadUserProfile(IDComponent.Utility.Util.GetLocalPath(), @"\" + IBCOMMON + "\\" + IBWINIDRIVEINI,
               ELMERAIDRIVE, "ORACLE_LOCALDRIVE", ref sDrive);
                if (string.IsNullOrEmpty(sDrive))
                {
                    ObjUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                 ELMERAIDRIVE, "LocalPortableDrive", ref sDrive);
                    if (string.IsNullOrEmpty(sDrive))
                    {
                        ObjUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI,
                     ELMERAIDRIVE, "PortableDrive", ref sDrive);
                    }
                }
                // The resolved drive becomes the sender's local destination, which
                // ConfigureDriveLocation later copies back into driveLocation.
                objOnlineLocalCloudDriveSelectionViewModel.LocalBackupDestination = sDrive;

                OracleServerBackupPathLabel = LocalizationUtility.GetLocalizedMessage("LBL_ORA_LOCAL_ENC_BKP_PATH");
            }
            catch
            {
                ObjUtil.Write_UITrace("Error in OracleServerViewModel.ConfigureLocalCloudDriveControls()");
            }
        }

        /// <summary>
        /// Copies the sender's local destination when IsLocalBackupOnly is set, and its express
        /// destination otherwise; save writes driveLocation only in express and local modes.
        /// </summary>
        internal void ConfigureDriveLocation(object sender, EventArgs e)
        {
            try
            {
                OnlineLocalCloudDriveSelectionViewModel ObjOnlineLocalCloudDriveSelectionViewModel = sender as OnlineLocalCloudDriveSelectionViewModel;
                if (IsLocalBackupOnly)
                {
                    driveLocation = ObjOnlineLocalCloudDriveSelectionViewModel.LocalBackupDestination;
                }
                else
                {
                    driveLocation = ObjOnlineLocalCloudDriveSelectionViewModel.ExpressBackupDestination;
                }
            }
            catch
            {
                ObjUtil.Write_UITrace(@"Exception inside OracleServerViewModel.ConfigureDriveLocation" + ExePath.ToString());
            }
        }
        #endregion

    }
}
#endregion
