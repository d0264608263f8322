/*
 * Decides which Oracle server pane is on screen (login, backup or restore) by setting visibility
 * flags on three child view models, which are created once and shared through a single lazily
 * built instance. LoadLoginWindow runs first: it checks the installed Oracle version and home
 * path, and if they are not usable it shows a message and stops. Otherwise it initialises the
 * login view model and opens the backup view. The two commands switch tabs, and each shows the
 * login pane until a login has succeeded. The backup command also defers to any server restore
 * that is in progress.
 */
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using Microsoft.Win32;
using OracleLib;
using System;

namespace BriveDor.ViewModels.ServerBackup.Oracle_Server
{
    public class OracleServerControlViewModel : BaseViewModels.BaseViewModel
    {
        private bool _isOracleServerRestoreVisible;
        /// <summary>
        /// Filled on the first read of GetInstance; the constructor is private, so that getter is
        /// the usual way to get the instance.
        /// </summary>
        public static OracleServerControlViewModel _instance = null;

        #region Properties
        public bool IsOracleServerRestoreVisible
        {
            get { return _isOracleServerRestoreVisible; }
            set { _isOracleServerRestoreVisible = value; }
        }
        /// <summary>
        /// Builds the instance on first access and returns the same object on every later read.
        /// </summary>
        public static OracleServerControlViewModel GetInstance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OracleServerControlViewModel();
                }
                return _instance;
            }
        }
        private bool isOracleServerBackupTab;
        public bool IsOracleServerBackupTab
        {
            get
            {
                return isOracleServerBackupTab;
            }
            set
            {
                // SetProperty stores the value and raises the change notification, so a bound tab
                // header follows programmatic switches.
                SetProperty(ref isOracleServerBackupTab, value, "IsOracleServerBackupTab");
            }
        }

        private bool isOracleServerRestoreTab;
        public bool IsOracleServerRestoreTab
        {
            get { return isOracleServerRestoreTab; }
            set { SetProperty(ref isOracleServerRestoreTab, value, "IsOracleServerRestoreTab"); }
        }

        System.Windows.Controls.UserControl oracleServerControls = null;
        public System.Windows.Controls.UserControl OracleServerControls
        {
            get
            {
                return oracleServerControls;
            }
            set
            {
                oracleServerControls = value;
                // Raises the notification by hand, because this setter does not go through
                // SetProperty.
                RaisePropertyChanged("OracleServerControls");
            }
        }
        private BaseViewModels.BaseViewModel _currentViewModel;

        #endregion
        #region Commands
        public RelayCommand OpenOracleServerBackupViewCommand
        {
            get;
            set;
        }

        public RelayCommand OpenOracleServerRestoreViewCommand
        {
            get;
            set;
        }
        #endregion
        public OracleServerViewModel OracleServerVM
        {
            get;
            set;
        }

        public OracleServerRestoreViewModel OracleServerRestoreVM
        {
            get;
            set;
        }

        public OracleServerLoginWindowViewModel OracleServerLoginWindowVM
        {
            get;
            set;
        }

        private OracleServerControlViewModel()
        {
            try
            {
                // Both content view models must exist before the login view model is built, since
                // it receives them as constructor arguments.
                OracleServerVM = new OracleServerViewModel();
                OracleServerRestoreVM = new OracleServerRestoreViewModel();
                OracleServerLoginWindowVM = new OracleServerLoginWindowViewModel(OracleServerVM, OracleServerRestoreVM);
               
                // The can-execute predicates always return true, so both commands stay enabled
                // whatever the login state.
                OpenOracleServerBackupViewCommand = new RelayCommand(new Action<object>((o) => OpenOracleServerBackupView(o)), new Predicate<object>((o) => { return true; }));
                OpenOracleServerRestoreViewCommand = new RelayCommand(new Action<object>((o) => OpenOracleServerRestoreView(o)), new Predicate<object>((o) => { return true; }));
                // The backup tab starts selected, matching LoadLoginWindow, which opens the backup
                // view.
                IsOracleServerBackupTab = true;
            }
            catch (Exception ex)
            {
                // A failure here is only logged, so the instance is still returned with any
                // properties not yet assigned left null.
                ObjUtil.Write_UITrace("Error while initializing the OracleServerControlViewModel" + ex.ToString());
            }

        }

        /// <summary>
        /// Checks for Oracle Version and Installation
        /// </summary>
        /// <returns>Installation Status</returns>
        private bool CheckOracleVersion()
        {
            bool isVersionNotAvailable = false;
            try
            {
                oraclass oraObj = new oraclass();
                oraclass.OracleVersion ver = oraObj.GetOracleVersion();
                string OraclePath = oraObj.GetOraclehomepath();
                // Only 11gR2, 12c and 18c are accepted. A not-installed result passes this test
                // and is rejected only if the home path is also blank.
                if (ver != oraclass.OracleVersion.ORCL_NOTINSTALLED && ver != oraclass.OracleVersion.ORCL_11gR2 && ver != oraclass.OracleVersion.ORCL_12c && ver != oraclass.OracleVersion.ORCL_18C)
                {
                    isVersionNotAvailable = true;
                }
                // A null path makes Trim throw, and the catch below then marks the version as
                // unavailable.
                if (OraclePath.Trim() == string.Empty)
                {
                    isVersionNotAvailable = true;
                }
                ObjUtil.Write_Trace("Available Oracle version :" + ver.ToString());
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in CheckOracleVersion. Reason : " + ex.ToString());
                isVersionNotAvailable = true;
            }
            // One message covers every rejection reason: unsupported version, blank path or
            // exception.
            if (isVersionNotAvailable)
            {
                BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_ORC_NOTINSTALLED"), PopupType.INFORMATION, WindowType.OK);
            }
            // Inverted, so true means Oracle is usable and the caller may continue.
            return !isVersionNotAvailable;
        }


        /// <summary>
        /// Opens Backup View for Oracle Server
        /// </summary>
        /// <param name="o"></param>
        private void OpenOracleServerBackupView(object o)
        {
            try
            {
                // Tells the login view model it is in backup mode before any pane is chosen.
                OracleServerLoginWindowVM.IsOracleServerRestore = false;
                IsOracleServerBackupTab = true;
                IsOracleServerRestoreTab = false;
                // When CheckServerRestoreProgress returns true, the panes stay as they are and the
                // tab selection is flipped back to restore.
                if (!ViewModelService.Instance.CheckServerRestoreProgress())
                {
                    // A backup pane with its progress tab visible or its backup paused is shown
                    // without asking for a new login, so a running or paused backup stays
                    // reachable.
                    if (OracleServerLoginWindowVM.IsLoginSuccess || OracleServerVM.IsProgressTabVisible || OracleServerVM.OracleBackupProgressInstance.IsBackupPaused)
                    {
                        OracleServerLoginWindowVM.IsLoginViewVisible = false;
                        OracleServerRestoreVM.IsOracleServerRestoreVisible = false;
                        OracleServerVM.IsOracleServerBackupVisible = true;
                    }
                    else
                    {
                        OracleServerLoginWindowVM.IsLoginViewVisible = true;
                        OracleServerVM.IsOracleServerBackupVisible = false;
                        OracleServerRestoreVM.IsOracleServerRestoreVisible = false;
                    }
                }
                else
                {
                    IsOracleServerBackupTab = false;
                    IsOracleServerRestoreTab = true;
                }

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in OpenOracleServerBackupView :" + ex.ToString());
            }
        }

        /// <summary>
        /// Opens Restore View for oracle server
        /// </summary>
        /// <param name="o"></param>
        private void OpenOracleServerRestoreView(object o)
        {
            try
            {
                IsOracleServerBackupTab = false;
                IsOracleServerRestoreTab = true;
                OracleServerLoginWindowVM.IsOracleServerRestore = true;
                // Unlike the backup path, only login success is checked here; there is no progress
                // or pause condition.
                if (OracleServerLoginWindowVM.IsLoginSuccess)
                {
                    OracleServerLoginWindowVM.IsLoginViewVisible = false;
                    OracleServerVM.IsOracleServerBackupVisible = false;
                    OracleServerRestoreVM.IsOracleServerRestoreVisible = true;
                }
                else
                {
                    OracleServerLoginWindowVM.IsLoginViewVisible = true;
                    OracleServerVM.IsOracleServerBackupVisible = false;
                    OracleServerRestoreVM.IsOracleServerRestoreVisible = false;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in OpenOracleServerRestoreView :" + ex.ToString());
            }
        }

        /// <summary>
        /// Order matters: the version check can stop the flow before the login view model is
        /// initialised, and the backup view is opened only after initialisation. The null argument
        /// is fine because OpenOracleServerBackupView ignores its parameter.
        /// </summary>
        internal void LoadLoginWindow()
        {
            try
            {
                if (!CheckOracleVersion())
                    return;
                OracleServerLoginWindowVM.InitializeLoginViewModel();
                OpenOracleServerBackupView(null);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error while loading LoginWindow inside OracleServerControlViewModel.LoadLoginWindow" + ex.ToString());
            }

        }
    }
}
