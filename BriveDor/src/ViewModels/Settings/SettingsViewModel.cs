/*
 * Holds the settings screen's bindable state, its commands and the handlers that keep it in step
 * with the rest of the application. Each command property creates its RelayCommand the first time
 * it is read and binds it to an Execute method. The Password and NetworkPassword setters copy the
 * entered text into the details entry at the same position as the selected drive or share path.
 * The constructor resolves resource names, subscribes to ViewModelService and TCP messages, writes
 * the profile name into two sync configuration files, prepares background workers and a 30-second
 * timeout timer, and then loads the settings. Backup and restore status events are merged into one
 * busy flag.
 */
#region NameSpaces
using IDComponent;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using Sync;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BriveDor.Views.UserControls.Settings;
using System.Windows.Threading;
using System.Threading;
using IDComponent.Utility;
using System.Windows.Input;
using BriveDor.ViewModels.Utility;
using Client.Utility;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using BriveDor.Views.UserControls;
using Microsoft.Win32;
using Microsoft.Win32.TaskScheduler;
using IDComponent.AppResource;
#endregion
namespace BriveDor.ViewModels.Settings
{
    /// <summary>
    /// View model class for settings user control
    /// </summary>
    public partial class SettingsViewModel : BaseViewModel
    {
        public event EventHandler ClearPasswordRequested;
        /// <summary>
        /// WinForms timer, created disabled with a 30000 ms interval, whose Tick acts as the
        /// timeout for a pending map-drive or UNC connection check; it raises Tick through the
        /// window message loop rather than on a thread-pool thread.
        /// </summary>
        private System.Windows.Forms.Timer NetUseCommandStatusTimer;
        #region ICommands

        /// <summary>
        /// Backing field that stays null until OpenKnowMoreCommand is first read.
        /// </summary>
        private RelayCommand openKnowMoreCommand;
        /// <summary>
        /// IDUserControlLib.ViewModels.Commands.RelayCommand implements the ICommand interface for attaching command to
        /// UI control. ICommand allows to do certain task while attaching command to control.
        /// </summary>
        public RelayCommand OpenKnowMoreCommand
        {
            // Builds the command the first time it is read and hands back the same instance
            // afterwards; if the setter stores null, the next read builds a new one.
            get
            {
                if (this.openKnowMoreCommand == null)
                {
                    this.openKnowMoreCommand = new RelayCommand(OpenKnowMoreCommandExecute);
                }
                return this.openKnowMoreCommand;
            }
            set
            {
                this.openKnowMoreCommand = value;
            }
        }

        /// <summary>
        /// Event to send signal to close sync delete form
        /// </summary>
        public event SyncDeleteWindowOpenHandler SyncWindowCloseReceived;

        /// <summary>
        /// Delegate with no parameters, shared by SetFocusEvent and RemoveFocusEvent, so
        /// subscribers get no sender or arguments.
        /// </summary>
        public delegate void SetFocus();
        public event SetFocus SetFocusEvent;
        public event SetFocus RemoveFocusEvent;

        private RelayCommand removeExcludeItemCommand;
        /// <summary>
        /// Command to remove exclude item from DataGrid list.
        /// </summary>
        public RelayCommand RemoveExcludeItemCommand
        {
            get
            {
                if (this.removeExcludeItemCommand == null)
                {
                    // Because a CanExecute predicate is passed, the bound control's enabled state
                    // follows RemoveExcludeItemCommandCanExecute, which is checked before
                    // RemoveExcludeItemCommandExecute can run.
                    this.removeExcludeItemCommand = new RelayCommand(RemoveExcludeItemCommandExecute, RemoveExcludeItemCommandCanExecute);
                }
                return this.removeExcludeItemCommand;
            }
            set
            {
                this.removeExcludeItemCommand = value;
            }
        }

        private RelayCommand _CPUSelectCommand;
        /// <summary>
        /// Command to change the CPU throttle selection.
        /// </summary>
        public RelayCommand CPUSelectCommand
        {
            get
            {
                if (this._CPUSelectCommand == null)
                {
                    // The handler receives the command parameter from the bound control, for
                    // example the chosen throttle item.
                    this._CPUSelectCommand = new RelayCommand(CPUSelectCommandCommandExecute);
                }
                return this._CPUSelectCommand;
            }
            set
            {
                this._CPUSelectCommand = value;
            }
        }

        private RelayCommand closeCDPCommand;
        /// <summary>
        /// Command to close the CDP info popup.
        /// </summary>
        public RelayCommand CloseCDPCommand
        {
            get
            {
                if (this.closeCDPCommand == null)
                {
                    // Runs CloseCDPCommandExecute, which clears IsOpenCDPPopUp through its
                    // property setter.
                    this.closeCDPCommand = new RelayCommand(CloseCDPCommandExecute);
                }
                return this.closeCDPCommand;
            }
            set
            {
                this.closeCDPCommand = value;
            }
        }

        private RelayCommand verifyConnectionCommand;
        /// <summary>
        /// Command to verify the map drive connection.
        /// </summary>
        public RelayCommand VerifyConnectionCommand
        {
            get
            {
                if (this.verifyConnectionCommand == null)
                {
                    // Runs the map-drive check; while it waits for a reply,
                    // NetUseCommandStatusTimer limits the wait to 30 seconds.
                    this.verifyConnectionCommand = new RelayCommand(VerifyConnectionCommandExecute);
                }
                return this.verifyConnectionCommand;
            }
            set
            {
                this.verifyConnectionCommand = value;
            }
        }

        private RelayCommand networkVerifyConnectionCommand;
        /// <summary>
        /// Command to verify the UNC path connection.
        /// </summary>
        public RelayCommand NetworkVerifyConnectionCommand
        {
            get
            {
                if (this.networkVerifyConnectionCommand == null)
                {
                    // Network counterpart of VerifyConnectionCommand, for the selected UNC path;
                    // it shares the same timeout timer.
                    this.networkVerifyConnectionCommand = new RelayCommand(NetworkVerifyConnectionCommandExecute);
                }
                return this.networkVerifyConnectionCommand;
            }
            set
            {
                this.networkVerifyConnectionCommand = value;
            }
        }

        #region Network Map Drive

        private RelayCommand addNetworkDriveCommand;
        /// <summary>
        /// Command to add a network drive.
        /// </summary>
        public RelayCommand AddNetworkDriveCommand
        {
            get
            {
                if (this.addNetworkDriveCommand == null)
                {
                    // Created without a CanExecute predicate, so the bound control is always
                    // enabled as far as the command is concerned.
                    this.addNetworkDriveCommand = new RelayCommand(AddNetworkDriveCommandExecute);
                }
                return this.addNetworkDriveCommand;
            }
            set
            {
                this.addNetworkDriveCommand = value;
            }
        }

        private RelayCommand removeNetworkDriveCommand;
        /// <summary>
        /// Command to remove a network drive.
        /// </summary>
        public RelayCommand RemoveNetworkDriveCommand
        {
            get
            {
                if (this.removeNetworkDriveCommand == null)
                {
                    // Unlike the add command, removal is gated by
                    // RemoveNetworkDriveCommandCanExecute.
                    this.removeNetworkDriveCommand = new RelayCommand(RemoveNetworkDriveCommandExecute, RemoveNetworkDriveCommandCanExecute);
                }
                return this.removeNetworkDriveCommand;
            }
            set
            {
                this.removeNetworkDriveCommand = value;
            }
        }

        private RelayCommand passwordChangedCommand;
        /// <summary>
        /// Command raised when the password changes.
        /// </summary>
        public RelayCommand PasswordChanged
        {
            get
            {
                if (this.passwordChangedCommand == null)
                {
                    // PasswordChangedExecute ignores its parameter and only raises
                    // PasswordSetEvent, so a change in the password box reaches the view only
                    // through that event.
                    this.passwordChangedCommand = new RelayCommand(PasswordChangedExecute);
                }

                return this.passwordChangedCommand;
            }
            set
            {
                this.passwordChangedCommand = value;
            }
        }

        #endregion Network Map Drive

        private RelayCommand archiveCleanupNowCommand;
        /// <summary>
        /// Command to start the archive cleanup.
        /// </summary>
        public RelayCommand ArchiveCleanupNowCommand
        {
            get
            {
                if (this.archiveCleanupNowCommand == null)
                {
                    // Starts the cleanup run; bgwArchiveCleanup is the worker created for this
                    // area in the constructor.
                    this.archiveCleanupNowCommand = new RelayCommand(ArchiveCleanupNowCommandExecute);
                }

                return this.archiveCleanupNowCommand;
            }
            set
            {
                this.archiveCleanupNowCommand = value;
            }
        }

        private RelayCommand cancelCommand;
        /// <summary>
        /// Cancel Command to When user click on cancel button in General Settings tabItem.
        /// </summary>
        public RelayCommand CancelCommand
        {
            get
            {
                if (this.cancelCommand == null)
                {
                    // Bound to the cancel button of the General Settings tab.
                    this.cancelCommand = new RelayCommand(CancelCommandExecute);
                }

                return this.cancelCommand;
            }
            set
            {
                this.cancelCommand = value;
            }
        }

        private RelayCommand openFileCommand;
        /// <summary>
        /// Command to open file.
        /// </summary>
        public RelayCommand OpenFileCommand
        {
            get
            {
                if (openFileCommand == null)
                {
                    // Runs OpenFileBrowse, which receives the bound control's command parameter.
                    openFileCommand = new RelayCommand(OpenFileBrowse);
                }

                return openFileCommand;
            }

            set
            {

                openFileCommand = value;
            }
        }

        private RelayCommand insertFullPathCommand;
        /// <summary>
        /// Command to clean exclude the file with full path.
        /// </summary>
        public RelayCommand InsertFullPathCommand
        {
            get
            {
                if (insertFullPathCommand == null)
                {
                    // Runs InsertFullPathCommandExecute for the full-path exclusion entry.
                    insertFullPathCommand = new RelayCommand(InsertFullPathCommandExecute);
                }

                return insertFullPathCommand;
            }

            set
            {

                insertFullPathCommand = value;
            }
        }

        private RelayCommand addExcludeItemCommand;

        /// <summary>
        /// Command to add exclude item into DataGrid list.
        /// </summary>
        public RelayCommand AddExcludeItemCommand
        {
            get
            {
                if (this.addExcludeItemCommand == null)
                {
                    // Runs AddExcludeItemExecute, which adds a row to the exclude list.
                    this.addExcludeItemCommand = new RelayCommand(AddExcludeItemExecute);
                }

                return this.addExcludeItemCommand;
            }
            set
            {
                this.addExcludeItemCommand = value;
            }
        }

        /// <summary>
        /// Command for selection change in the settings.
        /// </summary>
        public RelayCommand SelectionChangedCommand
        {
            get
            {
                if (this.selectionChangedCommand == null)
                {
                    // Its backing field selectionChangedCommand is declared after this property,
                    // which is allowed for instance fields.
                    this.selectionChangedCommand = new RelayCommand(SelectionChangedCommandExecute);
                }
                return this.selectionChangedCommand;
            }
            set
            {
                this.selectionChangedCommand = value;
            }
        }

        private RelayCommand selectionChangedCommand;
        private RelayCommand saveSettings;
        /// <summary>
        /// Command For Save Settings.
        /// </summary>
        public RelayCommand SaveSettings
        {
            get
            {
                if (this.saveSettings == null)
                {
                    // SaveSettingsCommand is the method that persists the edited settings.
                    this.saveSettings = new RelayCommand(SaveSettingsCommand);
                }
                return this.saveSettings;
            }
            set
            {
                this.saveSettings = value;
            }
        }

        /// <summary>
        /// List of files to exclude
        /// </summary>
        public List<string> ExcludeFileList { get; set; }

        private RelayCommand verifyBackupSetCommand;
        /// <summary>
        /// Command to verify changes
        /// </summary>
        public RelayCommand VerifyBackupSetCommand
        {
            get
            {
                if (this.verifyBackupSetCommand == null)
                {
                    // Runs VerifyBackupSetEvent; the related VerifyBackupSetVisibility follows the
                    // dedup server check in UpdateForNonDedup.
                    this.verifyBackupSetCommand = new RelayCommand(VerifyBackupSetEvent);
                }
                return this.verifyBackupSetCommand;
            }
            set
            {
                this.verifyBackupSetCommand = value;
            }
        }

        private RelayCommand resetToDefaultCommand;

        /// <summary>
        /// Command to reset exclude list to default.
        /// </summary>
        public RelayCommand ResetToDefaultExcludeItemCommand
        {
            get
            {
                if (this.resetToDefaultCommand == null)
                {
                    // Runs ResetToDefaultExcludeItemCommandExecute to restore the default exclude
                    // entries.
                    this.resetToDefaultCommand = new RelayCommand(ResetToDefaultExcludeItemCommandExecute);
                }
                return this.resetToDefaultCommand;
            }
            set
            {
                this.resetToDefaultCommand = value;
            }
        }

        private RelayCommand schAlertCommand;
        /// <summary>
        /// Command to change alert settings.
        /// </summary>
        public RelayCommand SchAlertCommand
        {
            get
            {
                // Same create-once pattern as the other commands, written on one line.
                if (this.schAlertCommand == null) this.schAlertCommand = new RelayCommand(SchAlertCommandExecute);
                return this.schAlertCommand;
            }
            set { this.schAlertCommand = value; }
        }

        private RelayCommand batteryCommand;
        /// <summary>
        /// Command to change user preference settings for battery and alert settings.
        /// </summary>
        public RelayCommand BatteryCommand
        {
            get
            {
                // Runs BatteryCommandExecute for the battery and alert preferences.
                if (this.batteryCommand == null) this.batteryCommand = new RelayCommand(BatteryCommandExecute);
                return this.batteryCommand;
            }
            set { this.batteryCommand = value; }
        }

        #endregion ICommands

        private UserControl _exclusionsUserControl;
        /// <summary>
        /// To assign values to ExclusionsUserControl
        /// </summary>
        public UserControl ExclusionsUserControl
        {
            get
            {
                return this._exclusionsUserControl;
            }
            set
            {
                // Change notification is raised only when a different control instance is
                // assigned, so assigning the same control again does not rebind the view.
                if (this._exclusionsUserControl != value)
                {
                    this._exclusionsUserControl = value;
                    RaisePropertyChanged("ExclusionsUserControl");
                }
            }
        }

        /// <summary>
        /// Command to open settings help
        /// </summary>
        public RelayCommand onHelpSettingsCommand { get; set; }

        /// <summary>
        /// Starts hidden; the timeout handler hides it again if a map-drive check gets no reply.
        /// </summary>
        private bool connectingLabelVisible = false;

        /// <summary>
        /// To handle the visibility of connecting label
        /// </summary>
        public bool ConnectingLabelVisible
        {
            get
            {
                return connectingLabelVisible;
            }

            set
            {

                // Notifies only on a real change, so repeated assignments of the same value do not
                // trigger bindings.
                if (value != this.connectingLabelVisible)
                {
                    connectingLabelVisible = value;
                    RaisePropertyChanged("ConnectingLabelVisible");
                }
            }
        }

        /// <summary>
        /// UNC-path counterpart of connectingLabelVisible, hidden by the timeout handler's UNC
        /// branch.
        /// </summary>
        private bool networkConnectingLabelVisible = false;

        /// <summary>
        /// To handle the visibility of network connecting label
        /// </summary>
        public bool NetworkConnectingLabelVisible
        {
            get
            {
                return networkConnectingLabelVisible;
            }

            set
            {

                if (value != this.networkConnectingLabelVisible)
                {
                    networkConnectingLabelVisible = value;
                    RaisePropertyChanged("NetworkConnectingLabelVisible");
                }
            }
        }

        /// <summary>
        /// Holds the map-drive password box text; null until the first assignment.
        /// </summary>
        private string _password = null;
        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                // Unlike most setters here, this one always writes the value back into
                // arrMapDetails and raises PropertyChanged, even when the value has not changed.
                this._password = value;
                // Precondition: SelectedDrive must be an item of Drives, because its position
                // there indexes arrMapDetails and IndexOf returns -1 for a missing item.
                if (SelectedDrive != null)
                {
                    // The entry is read out, its Password changed and stored back at the same
                    // position, so arrMapDetails keeps each drive's password while the user moves
                    // between drives.
                    var tmpSe = this.arrMapDetails[this.Drives.IndexOf(SelectedDrive)];
                    tmpSe.Password = _password;
                    this.arrMapDetails[this.Drives.IndexOf(SelectedDrive)] = tmpSe;
                }
                RaisePropertyChanged("Password");
            }
        }

        /// <summary>
        /// UNC-path password box text, kept apart from Password so the two forms do not share
        /// input.
        /// </summary>
        private string _networkPassword = null;
        public string NetworkPassword
        {
            get
            {
                return this._networkPassword;
            }
            set
            {
                this._networkPassword = value;
                // Same rule as Password, with SharePaths and arrUNCDetails: the position of
                // SelectedUNCPath in SharePaths selects the entry that is updated.
                if (SelectedUNCPath != null)
                {
                    var tmpSe = this.arrUNCDetails[this.SharePaths.IndexOf(SelectedUNCPath)];
                    tmpSe.Password = _networkPassword;
                    this.arrUNCDetails[this.SharePaths.IndexOf(SelectedUNCPath)] = tmpSe;
                }
                RaisePropertyChanged("NetworkPassword");
            }
        }

        /// <summary>
        /// Starts closed; opening it starts a 25-second auto-close in OnOpenCDPPopUp.
        /// </summary>
        private bool isOpenCDPPopUp = false;

        /// <summary>
        /// To handle the visibility of OpenCDPpopup
        /// </summary>
        public bool IsOpenCDPPopUp
        {
            get
            {
                return isOpenCDPPopUp;
            }

            set
            {

                // A repeated assignment of the current value does nothing, so setting true again
                // does not start another auto-close timer.
                if (this.isOpenCDPPopUp != value)
                {
                    // The timer is started before the field is stored and notification is raised;
                    // only the change to true starts one, closing never does.
                    if (value)
                        OnOpenCDPPopUp();
                    this.isOpenCDPPopUp = value;
                    RaisePropertyChanged("IsOpenCDPPopUp");
                }
            }
        }

        /// <summary>
        /// Each call creates its own DispatcherTimer on the current thread's dispatcher; after 25
        /// seconds it sets IsOpenCDPPopUp to false and stops itself, so it fires only once.
        /// </summary>
        private void OnOpenCDPPopUp()
        {
            DispatcherTimer timerCloseCDPPopup = new DispatcherTimer();
            timerCloseCDPPopup.Interval = TimeSpan.FromSeconds(25);
            timerCloseCDPPopup.Tick += (sender, args) =>
            {
                this.IsOpenCDPPopUp = false;
                timerCloseCDPPopup.Stop();
            };
            timerCloseCDPPopup.Start();
        }
        /// <summary>
        /// Closes the CDP info popup
        /// </summary>
        private void CloseCDPCommandExecute(object obj)
        {
            // Going through the property raises change notification, and because the new value is
            // false no timer is started.
            this.IsOpenCDPPopUp = false;
        }
        #region VARIABLES

        /// <summary>
        /// Application data path
        /// </summary>
        private string APPDATA_PATH;
        /// <summary>
        /// Global path variable
        /// </summary>
        private string FILEPATHNAME = string.Empty;
        /// <summary>
        /// Open file path
        /// </summary>
        private string OPENFILEPATH = string.Empty;
        /// <summary>
        /// User Name path
        /// </summary>
        private string strUserName = string.Empty;
        /// <summary>
        /// Idirve application identifier
        /// </summary>
        private int IDRIVEAPPLICATION = 1;
        /// <summary>
        /// Backup location
        /// </summary>
        private string BACKUP_LOCATION = string.Empty;
        /// <summary>
        /// Check whether the application is running in non installer type
        /// Ex. Portable,DOT,or Others
        /// </summary>
        private string strPortable = string.Empty;
        /// <summary>
        /// If the application is running in portable the path is to be set in 
        /// strPortablePath
        /// </summary>
        private string strPortablePath = string.Empty;
        /// <summary>
        /// To store map drive details
        /// </summary>
        private List<MapDetails> arrMapDetails = new List<MapDetails>();
        /// <summary>
        /// To store map drive initial details
        /// </summary>
        private List<MapDetails> arrMapInitDetails = new List<MapDetails>();

        /// <summary>
        /// To store UNC path details
        /// </summary>
        private List<MapDetails> arrUNCDetails = new List<MapDetails>();
        /// <summary>
        /// To store UNC Path initial details
        /// </summary>
        private List<MapDetails> arrUNCInitDetails = new List<MapDetails>();

        /// <summary>
        /// Default backup set
        /// </summary>
        public String DEFAULT_BKPSET = "Default BackupSet";
        /// <summary>
        /// Inital settings for general tab item
        /// </summary>
        private Dictionary<string, string> InitialSettings = new Dictionary<string, string>();
        /// <summary>
        /// Archive cleanup details
        /// </summary>
        private Dictionary<string, string> ArchiveCleanupDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Frequency
        /// </summary>
        private Dictionary<string, string> frequencyWithLanngCombo = new Dictionary<string, string>();
        /// <summary>
        /// List of items to exclude in the file
        /// </summary>
        private List<string> lstFileList = new List<string>();
        /// <summary>
        /// String to have sync config file
        /// </summary>
        private String strSyncConfigFile = String.Empty;

        /// <summary>
        /// String to have sync app data file
        /// </summary>
        private String syncAppDataFilePath = String.Empty;

        /// <summary>
        /// Label text for the archive cleanup area while a result is being prepared; it is a fixed
        /// literal, not a localized string.
        /// </summary>
        private readonly string archiveCleanupGeneratingLabelContent = "Generating..";

        /// <summary>
        /// Leading '&amp;' characters are removed from the localized caption; a caption of
        /// "&amp;Cleanup Now" would become "Cleanup Now".
        /// </summary>
        private string cleanUpNowButtonContent = LocalizationUtility.GetLocalizedMessage("MSG_BTN_CLEANUP").TrimStart(new char[] { '&' });
        private readonly object lockobj = new object();

        /// <summary>
        /// Public field separate from the Password property; the timeout handler clears both in one
        /// assignment.
        /// </summary>
        public string password = string.Empty;

        /// <summary>
        /// Enable flag for the UNC verify action, turned back on through EnableNetworkVerifyConnBtn
        /// after a timeout.
        /// </summary>
        private bool isNetworkConnectionVerifyEnabled = true;

        /// <summary>
        /// True while a map-drive check waits for a reply; the timer's first branch runs only when
        /// this is set, and it clears the flag first so the timeout is handled once.
        /// </summary>
        private bool waitingForResponse = false;
        /// <summary>
        /// Public field paired with NetworkPassword; the UNC timeout branch clears both together.
        /// </summary>
        public string networkpassword = string.Empty;

        /// <summary>
        /// UNC counterpart of waitingForResponse; it is checked only when no map-drive wait is
        /// pending.
        /// </summary>
        private bool waitingForUNCDriveResponse = false;
        /// <summary>
        /// Enable flag for the map-drive verify action, turned back on through EnableVerifyConnBtn
        /// after a timeout.
        /// </summary>
        private bool isConnectionVerifyEnabled = true;
        private int VerifySelectionType;

        private bool showSuccessPopup;
        private PreferencesLockSettings _PrefLockSettings_Instance;
        private string textProtectionError;
        private bool archiveCleanupGeneratingLabel;
        private bool isShowOptimizeNetworkResource;
        private bool cpuThrootleVisible;
        private bool isOptimizeResourceEnabled;
        private ObservableCollection<string> lstViewArchiveCleanupRecords;
        private bool showOperationMessage;
        private bool deleteSyncEnabled;
        private int selectedExcludeIndex;
        private string accounttype;
        private string selectedlanguage;
        private string ipadd;
        private string quota;
        private bool verifyBackupSetVisibility;
        private bool isBackupInProgress;
        private bool isRestoreInProgress;
        private bool isBackupOrRestoreInProgress;
        private bool isUnloadRequired;

        #endregion VARIABLES

        /// <summary>
        /// The order matters: resource names and GlobalOp are set before any path is built, and
        /// SettingsInitialization runs last, after every subscription, worker and timer exists.
        /// </summary>
        public SettingsViewModel() : base()
        {
            // These resource lookups supply the INI and folder names used to build paths later;
            // RefreshExcludeList, for example, joins GlobalOp.sAppPath, IBCOMMON and a file name.
            IBWINSERVERINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            IBWINIDRIVEINI = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            ELMERAIDRIVE = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBCOMMON = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
            APPDATA_PATH = CurrentUserData.AppPath;

            // The field initializer runs before this body, so each instance appends only once; a
            // stripped profile name of Home gives "Default BackupSet_Home".
            DEFAULT_BKPSET = DEFAULT_BKPSET + "_" + Util.StripSpecialChars(Client.Utility.UserDetails.GetUserDetailsObj().sProfilename);
            // Captures the context of the constructing thread; the tray handler and the timeout
            // handler call Send on it, so the object must be built on a thread that has a
            // SynchronizationContext.
            uiContext = SynchronizationContext.Current;
            GlobalOp = new GlobalOperation();

            // GlobalOp must exist before this line, since sEXEPath is read from it.
            FILEPATHNAME = GlobalOp.sEXEPath;
            // Settings loads requested from the tray reach SettingsInitializationFromTray, which
            // runs SettingsInitialization on the captured context.
            ViewModelService.Instance.LoadSettings += SettingsInitializationFromTray;

            //Do not need to open sync window at the time of startup
            ShowDeleteForm = false;

            strPortable = Util.ProductName;
            // The resource is read twice; strPortablePath changes only when the value is
            // non-empty, so otherwise it stays string.Empty.
            if (IDComponent.AppResource.ResourceDictionary.Resources.GetResource("StrPortablePath").Length > 0)
            {
                strPortablePath = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("StrPortablePath");
            }


            NotifyFailureFailedFiles = true;

            MapDriveEnabled = true;

            LstViewArchiveCleanupRecords = new ObservableCollection<string>();
            OPENFILEPATH = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("openfilepath");

            // Removing first keeps this instance from being attached twice; the removal only
            // matches a handler bound to this same instance, so handlers of other instances stay
            // attached.
            IDComponent.TCP.TCPClientWrapper.Instance.MessageReceived -= Instance_MessageReceived;
            IDComponent.TCP.TCPClientWrapper.Instance.MessageReceived += Instance_MessageReceived;

            // The singleton service events hold a reference to this instance and call these
            // handlers for each backup or restore status change.
            ViewModelService.Instance.BackupStatusChanged += this.BackupStatusChangedHandler;
            ViewModelService.Instance.RestoreStatusChanged += this.RestoreStatusChangedHandler;

            ViewModelService.Instance.IsFromRefreshSettings += Instance_IsFromRefreshSettings;
            // Lock updates from the service are handled by Instance_UpdateSettingsforLock.
            ViewModelService.Instance.UpdateSettingsLock += Instance_UpdateSettingsforLock;

            // Unlike the other commands, the help command is created eagerly here, and the lambda
            // passes the parameter straight through.
            onHelpSettingsCommand = new RelayCommand(o => { OnHelpSettingsCommandExecute(o); });
            DeleteSyncEnabled = true;
            TextProtectionError = LocalizationUtility.GetLocalizationString("TT_IGNOREPROTECTERROR");
            // Registers this instance with the settings service; a later instance replaces it.
            SettingsViewModelService.Instance.settingsViewModel = this;
            // Only the exclude worker gets its handlers here; bgwArchiveCleanup is created without
            // any.
            bgwArchiveCleanup = new BackgroundWorker();
            bgWorkerLoadExclude = new BackgroundWorker();
            bgWorkerLoadExclude.DoWork += new DoWorkEventHandler(BgWorkerExclude_DoWork);
            bgWorkerLoadExclude.WorkerReportsProgress = true;
            // Progress reports and cancellation requests are allowed on the exclude worker;
            // completion is handled by BgWorkerExclude_RunWorkerCompleted.
            bgWorkerLoadExclude.WorkerSupportsCancellation = true;
            bgWorkerLoadExclude.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BgWorkerExclude_RunWorkerCompleted);

            // This local hides the field of the same name, so the field stays empty; the value
            // read here is used only in the next three lines.
            string strUserName = string.Empty;
            // Reads the UserName entry from the profile INI under GlobalOp.sAppPath plus
            // "IBCOMMON\\" and returns it through the ref parameter.
            ObjUtil.ReadUserProfile(GlobalOp.sAppPath + "IBCOMMON\\", ClientConstants.IBWINIDRIVEINI, ClientConstants.ELMERAIDRIVE, "UserName", ref strUserName);
            // The same SyncRestoreLocation value, the stripped current profile name, is written to
            // both the sync config file and the sync app-data file of that user.
            Sync.UserSettingsReaderWriter.SetConfigurationValue(Sync.PathEngine.GetSyncConfigFullFilePath(strUserName), ConfigurationKey.SyncRestoreLocation, Util.StripSpecialChars(Util.GetCurrentProfilename()));
            Sync.UserSettingsReaderWriter.SetConfigurationValue(Sync.PathEngine.GetSyncAppDataFullFilePath(strUserName), ConfigurationKey.SyncRestoreLocation, Util.StripSpecialChars(Util.GetCurrentProfilename()));

            NetUseCommandStatusTimer = new System.Windows.Forms.Timer();
            // 30000 ms gives a 30-second limit for a connection reply; the timer stays disabled
            // until a check starts it.
            NetUseCommandStatusTimer.Interval = 30000; /* 30 second*/
            NetUseCommandStatusTimer.Enabled = false;
            NetUseCommandStatusTimer.Tick += NetUseCommandStatusTimer_Tick;
            // Runs after every subscription and worker above is in place.
            SettingsInitialization();
        }

        /// <summary>
        /// Handles the expiry of a connection check: the map-drive wait is checked first, otherwise
        /// the UNC wait; either branch stops the timer, hides the label, reports the failure,
        /// clears the stored password and re-enables verification.
        /// </summary>
        private void NetUseCommandStatusTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                ObjUtil.Write_Trace("Executing the NetUseCommandStatusTimer_Tick : timeout");
                // When neither wait flag is set, the tick does nothing and the timer keeps
                // running.
                if(waitingForResponse)
                {
                    /* Timeout occured. */
                    waitingForResponse = false;
                    NetUseCommandStatusTimer.Stop();
                    NetUseCommandStatusTimer.Enabled = false;
                    ConnectingLabelVisible = false;

                    ObjUtil.Write_Trace("Unable to connect. TCP timeout");
                    // Send runs the error box on the captured UI context and blocks until it
                    // returns, so the reset below happens after the user has seen the message.
                    uiContext.Send(x => { BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_SETTINGS_MAPDRIVE_CONN_FAIL"), PopupType.Error, WindowType.Small, false); }, null);

                    // Same precondition as the Password setter: SelectedDrive must be in Drives so
                    // that its position indexes arrMapDetails.
                    var tmpMap = this.arrMapDetails[this.Drives.IndexOf(SelectedDrive)];
                    tmpMap.Password = "";
                    // The property setter also writes an empty password into the same
                    // arrMapDetails entry; the next line then stores tmpMap, which holds the empty
                    // password and the current UserName.
                    Password = password = "";
                    tmpMap.UserName = UserName;
                    this.arrMapDetails[this.Drives.IndexOf(SelectedDrive)] = tmpMap;

                    // Null-conditional invoke: with no subscribers, no focus change is requested.
                    FocusPassword?.Invoke();

                    // Re-enables the map-drive verify action so the user can try again with a new
                    // password.
                    EnableVerifyConnBtn();
                }
                else if(waitingForUNCDriveResponse)
                {
                    /* Timeout occured. */
                    waitingForUNCDriveResponse = false;
                    NetUseCommandStatusTimer.Stop();
                    NetUseCommandStatusTimer.Enabled = false;
                    NetworkConnectingLabelVisible = false;
                    ObjUtil.Write_Trace("Unable to connect. TCP timeout");

                    uiContext.Send(x => { BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_SETTINGS_UNCPATH_CONN_FAIL"), PopupType.Error, WindowType.Small, false); }, null);

                    // Mirrors the map-drive reset for the selected share path, using SharePaths
                    // and arrUNCDetails.
                    var tmpMap = this.arrUNCDetails[this.SharePaths.IndexOf(SelectedUNCPath)];
                    tmpMap.Password = "";
                    NetworkPassword = networkpassword = "";
                    tmpMap.UserName = NetworkUserName;
                    this.arrUNCDetails[this.SharePaths.IndexOf(SelectedUNCPath)] = tmpMap;
                    // Moves focus to the network password box so the cleared password can be typed
                    // again.
                    FocusNetworkPassword?.Invoke();

                    EnableNetworkVerifyConnBtn();
                }
            }
            catch(Exception ex)
            {
                // Any exception from either branch is logged with its full details and not
                // rethrown.
                ObjUtil.Write_Trace(ObjUtil.FormatExceptionData(ex));
            }
        }

        /// <summary>
        /// To handle set IsFromRefreshSettings value
        /// </summary>
        private void Instance_IsFromRefreshSettings(bool value)
        {
            try
            {
                // Stores the flag received from the service in IsUnloadRequired.
                this.IsUnloadRequired = value;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SettingsViewModel.Instance_IsFromRefreshSettings : " + ex.Message);
            }
        }

        /// <summary>
        /// To handle set the IsBackupInProgress status
        /// </summary>
        private void BackupStatusChangedHandler(bool value)
        {
            try
            {
                // Stores the new backup state before the combined flag is recomputed, so
                // IsBackupOrRestoreInProgress sees the current value.
                this.IsBackupInProgress = value;
                IsBackupOrRestoreRunning();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SettingsViewModel.BackupStatusChangedHandler : " + ex.Message);
            }
        }

        private void RestoreStatusChangedHandler(bool value)
        {
            try
            {
                // Same ordering as the backup handler: store the restore state, then recompute the
                // combined flag.
                this.IsRestoreInProgress = value;
                IsBackupOrRestoreRunning();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SettingsViewModel.RestoreStatusChangedHandler : " + ex.Message);
            }
        }

        private void IsBackupOrRestoreRunning()
        {
            try
            {
                // The flag is true while either job runs; with backup false and restore true it is
                // true, and it turns false only when both are false.
                this.IsBackupOrRestoreInProgress = IsBackupInProgress || IsRestoreInProgress;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SettingsViewModel.IsBackupOrRestoreRunning : " + ex.Message);
            }
        }

        /// <summary>
        /// To create exclude lists, ExcludeWldFile.txt and ExcludeWldFld.txt if not present
        /// </summary>
        private void RefreshExcludeList()
        {
            // Each file is written only if it is missing, so an existing exclude list is never
            // overwritten here.
            try
            {
                if (!File.Exists(GlobalOp.sAppPath + IBCOMMON + "\\ExcludeWldFld.txt"))
                {
                    string strContent = string.Empty;
                    // Entries are separated by a single '\r' character.
                    strContent = "BriveDorLocal1" + "\r";

                    // Trimming '\\' before GetDirectoryName makes the result the parent of the
                    // profile folder; C:\Users\name gives C:\Users, and the entry becomes
                    // C:\Users\*\AppData1.
                    string strUnixTempFolder = System.IO.Path.GetDirectoryName(System.Environment.GetFolderPath(Environment.SpecialFolder.UserProfile).Trim(new char[] { '\\' }));
                    strUnixTempFolder = strUnixTempFolder + "\\" + "*\\AppData1" + "\r"; ;
                    strContent = strContent + strUnixTempFolder;
                    // Both files are written as UTF-16 (Encoding.Unicode) under GlobalOp.sAppPath
                    // plus IBCOMMON.
                    ObjUtil.WriteFile_Append(GlobalOp.sAppPath + IBCOMMON + "\\", "ExcludeWldFld.txt", strContent, Encoding.Unicode, false);
                }
                if (!File.Exists(GlobalOp.sAppPath + IBCOMMON + "\\ExcludeWldFile.txt"))
                {
                    string strContent = string.Empty;
                    // Default file exclusion pattern, written only when ExcludeWldFile.txt is
                    // missing.
                    strContent = "~*.tmp1" + "\r";
                    ObjUtil.WriteFile_Append(GlobalOp.sAppPath + IBCOMMON + "\\", "ExcludeWldFile.txt", strContent, Encoding.Unicode, false);
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SettingsViewModel.RefreshExcludeList : " + ex.Message);
            }
        }

        private void SettingsInitializationFromTray()
        {
            // Send marshals the call onto the context captured in the constructor and blocks the
            // raising thread until SettingsInitialization finishes.
            uiContext.Send(x => { SettingsInitialization(); }, null);
        }

        private void UpdateForNonDedup()
        {
            try
            {
                // The verify-backup-set control is shown only when UtilDedup reports a dedup
                // server.
                this.VerifyBackupSetVisibility = UtilDedup.Instance.IsDedupServer;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in SettingsViewModel.UpdateForNonDedup : " + ex.Message);
            }
        }

        private void PasswordChangedExecute(object o)
        {
            // Null-conditional, so nothing happens if the view has not subscribed.
            PasswordSetEvent?.Invoke();
        }

        #region Network Map Drive

        public event FocusUserNameHandler FocusUserName;
        /// <summary>
        /// Raised by the map-drive timeout branch after the stored password has been cleared.
        /// </summary>
        public event FocusPasswordHandler FocusPassword;
        public event FocusNetworkUserNameHandler FocusNetworkUserName;
        /// <summary>
        /// Raised by the UNC timeout branch after the network password has been cleared.
        /// </summary>
        public event FocusNetworkPasswordHandler FocusNetworkPassword;
        public event PasswordSet PasswordSetEvent;

        /// <summary>
        /// Backs MapDriveEnabled, which the constructor sets to true.
        /// </summary>
        private bool mapDriveEnabled;
        #endregion Network Map Drive
        #region Archive Cleanup
        /// <summary>
        /// Archive cleanup worker; the constructor creates it without attaching any handlers.
        /// </summary>
        private BackgroundWorker bgwArchiveCleanup;
        private bool isPeriodicCleanupOn;
        private int selectedDay;
        private int selectedPercent;
        private int selectedFilePercent;

        /// <summary>
        /// Public list of selected archive items.
        /// </summary>
        public List<string> lstSelArchiveItems;
        private ObservableCollection<string> filesPercentageList;
        private ObservableCollection<string> daysList;
        private ObservableCollection<string> percentageList;

        #endregion


        /// <summary>
        /// Public backing field; the constructor sets ShowDeleteForm to false so the sync window
        /// does not open at startup.
        /// </summary>
        public bool showDeleteForm = false;


        /// <summary>
        /// Sync delete popup window instance.
        /// </summary>
        private BriveDor.Views.Windows.cloud_drive.SyncdeletePopUp frmSyncDelete;
        private string userName;
        private string networkUserName;
        /// <summary>
        /// Set once in the constructor from SynchronizationContext.Current; every Send in this part
        /// goes through it.
        /// </summary>
        private SynchronizationContext uiContext;
        /// <summary>
        /// Number of files, for sync change on settings change
        /// </summary>
        public long nFileCount = 0;
        private bool bLockSyncWrite;
        private string backUpLocation;
        private bool isFullPath;
        private bool autoPause;
        /// <summary>
        /// Plain private flag, with no access modifier, defaulting to false.
        /// </summary>
        bool isThreadStop = false;
        #region DataMembers for Data Binding to XAML

        private SettingsModel selectedFilePath;
        private SettingsModel selectedExcludeItem;
        private bool isAuthentication;
        private bool isOpenFileBackup;
        /// <summary>
        /// The position of this value in Drives chooses which arrMapDetails entry the Password
        /// setter and the timeout handler update.
        /// </summary>
        private string selectedDrive;
        /// <summary>
        /// The position of this value in SharePaths chooses which arrUNCDetails entry
        /// NetworkPassword and the timeout handler update.
        /// </summary>
        private string selectedUNCPath;
        private string selectedFolder;

        #endregion DataMembers for Data Binding to XAML

        #region Properties

        private string driveName;
        private bool startBackupWithinVisible;
        private bool startBackupWithin;
        private bool generalSettingsVisible;
        private bool excludeFilesVisible;
        private bool isDedupEnable = false;
        private bool isShowOptimize = false;
        private bool notifyUpdates;
        /// <summary>
        /// Backs NotifyFailureFailedFiles, which the constructor sets to true.
        /// </summary>
        private bool notifyFailureFailedFiles;
        private decimal missFilesPer;
        private bool notifyFailureForMissingFiles;
        private bool ignoreFilePermission;
        private bool isEnabledAlertSchFails;
        private bool uploadMultiChunks;
        private bool restoreFileSettings;
        private bool alertScheduleFails;
        private decimal alertBackupsetDays;
        private int retainWimlibVersion;
        private DateTime notifyBackupTime;
        private decimal failurePercentage;
        private decimal scheduleFailAlertDays;
        #endregion Properties

        #region Alert
        private bool isPoweroffScheduledJobs;
        private bool isBatteryPresent;
        private bool isBatteryStopScheduledJobs;
        private bool isEnabledBatteryStop;
        private int batteryPercentage;
        private bool isRemotePowerOffLocked;
        #endregion
        #region Single profile section
        private bool isSingleProfile;
        private string currentProfileName;
        #endregion

        #region Hybernate Settings
        private bool isHybernate;
        private bool isRemoteHybernateLocked;
        #endregion
        #region Schedule Alert
        private bool isRemoteScheduleBackupLocked;
        #endregion Schedule Alert

        #region Open File

        private bool isShowOpenFilePath;

        private bool cDPChecked;

        private bool cDPEnabled;

        #endregion Open File
        #region Archive Cleanup
        private bool isOpenFileBackupChecked;
        #endregion Cleanup
        #region Sync Exclude
        /// <summary>
        /// Exclude rows shown in the DataGrid; initialExcludeItems holds the loaded copy.
        /// </summary>
        private ObservableCollection<SettingsModel> excludeItems;
        /// <summary>
        /// To store initial data
        /// </summary>
        private ObservableCollection<SettingsModel> initialExcludeItems;

        /// <summary>
        /// Background worker for exclude items
        /// </summary>
        private BackgroundWorker bgWorkerLoadExclude = null;
        #endregion Exclude
        #region Others
        private ObservableCollection<string> frequencyCombo;
        private ObservableCollection<string> languages;
        private int comboItemSelection;
        private bool isAutoPauseChcked = false;
        private int pCinUseBandWidthValue;
        private int pCNotinUseBandWidthValue;
        private int throttleValue;
        private int cPUThrottleValue;
        #endregion Others
        #region Network Map Drive
        /// <summary>
        /// Positions in this collection are used as indexes into arrMapDetails, so the two must
        /// stay in the same order and length.
        /// </summary>
        private ObservableCollection<string> drives;

        /// <summary>
        /// Positions in this collection are used as indexes into arrUNCDetails, so the two must
        /// stay in the same order and length.
        /// </summary>
        private ObservableCollection<string> sharePaths;
        private bool isOpenNetworkMapDrive;
        #endregion
    }
}
