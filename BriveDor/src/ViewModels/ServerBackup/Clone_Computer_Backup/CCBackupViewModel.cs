/*
 * Keeps the view state of the clone and backup screen in one lazily created shared instance.
 * Commands switch between a selection panel, an entire-machine tab and a disk-clone tab by setting
 * boolean properties that raise change notifications. The disk-clone path first picks an image
 * sub-tab from a saved operation type, or defaults to the drive-image sub-tab. Turning an image
 * sub-tab flag on writes a selection number to the shared DiskImageViewModelService. The
 * entire-machine path is gated by an OS version check, which reads the version from the registry
 * when the helper reports zero. Exceptions in the command handlers are caught and dropped.
 */
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup
{
    public class CCBackupViewModel : BaseViewModel
    {
            #region Variables and Fields
            /// <summary>
            /// Backing field for Instance; it stays null until the first get.
            /// </summary>
            private static CCBackupViewModel instance;
            private bool isCloneBackupVisible;
            private bool isC2CSelectionVisible;
            private bool isEntireMachineTabVisible;
            private bool isEntireMachineBackupTab;
            private bool isDiskCloneTabVisible;
            private bool isDriveImageTab;
            private bool isSystemImageTab;
            private bool isRestoreDriveImageTab;
            private bool isOsSystemImageTab;
            private bool isDiskCloneProgressVisible;

        public DriveImageBackupVieModel driveImageBackupVieModel;
        public DriveImageBackupVieModel systemImageBackupVieModel;
        public DriveImageRestoreVieModel driveImageRestoreVieModel;
        public DriveImageRestoreVieModel systemImageRestoreVieModel;

        #endregion Variables and Fields

        #region Constructor

        private CCBackupViewModel()
            {
                // Each command's can-execute predicate returns true, so bound controls stay
                // enabled whatever state the screen is in.
                DiskCloneCommand = new RelayCommand(o => DiskCloneCommandExecute(o), o => true);
                EMBCommand = new RelayCommand(o => EMBCommandExecute(o), o => true);
                GotoMainSelectionCommand = new RelayCommand(o => ViewSelectionScreen(), o => true);
                GoToRestoreCommand = new RelayCommand(o => GoToRestoreCommandExecute(), o => true);
                GoToRestoreMediaBuilderCommand = new RelayCommand(o => GoToRestoreMediaBuilderCommandExecute(), o => true);
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// Created on first read. The setter replaces the shared instance; assigning null makes the
        /// next read build a fresh one with new command objects.
        /// </summary>
        public static CCBackupViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CCBackupViewModel();
                }

                return instance;
            }

            set
            {
                instance = value;
            }
        }

        public RelayCommand DiskCloneCommand { get; set; }
        public RelayCommand EMBCommand { get; set; }
        public RelayCommand GotoMainSelectionCommand { get; set; }
        public RelayCommand GoToRestoreCommand { get; set; }
        public RelayCommand GoToRestoreMediaBuilderCommand { get; set; }

        public bool IsCloneBackupVisible
        {
            get
            {
                return isCloneBackupVisible;

            }
            set
            {
                // The equality guard means a notification is raised only when the value actually
                // changes.
                if (isCloneBackupVisible != value)
                {
                    isCloneBackupVisible = value;
                    RaisePropertyChanged("IsCloneBackupVisible");
                }
            }
        }

        public bool IsC2CSelectionVisible
        {
            get
            {
                return isC2CSelectionVisible;
            }
            set
            {
                if (isC2CSelectionVisible != value)
                {
                    isC2CSelectionVisible = value;
                    RaisePropertyChanged("IsC2CSelectionVisible");
                }
            }
        }


        public bool IsEntireMachineTabVisible
        {
            get
            {
                return isEntireMachineTabVisible;

            }
            set
            {
                if (isEntireMachineTabVisible != value)
                {
                    // Switching the tab on selects its backup sub-tab before the tab's own flag
                    // and notification change, so bindings see the sub-tab already selected when
                    // the tab appears.
                    if (value)
                        IsEntireMachineBackupTab = true;
                    isEntireMachineTabVisible = value;
                    RaisePropertyChanged("IsEntireMachineTabVisible");
                }
            }
        }

        public bool IsEntireMachineBackupTab
        {
            get
            {
                return isEntireMachineBackupTab;
            }
            set
            {
                if (isEntireMachineBackupTab != value)
                {
                    isEntireMachineBackupTab = value;
                }
                // Unlike most setters here, this one raises the notification even when the value
                // is unchanged, so assigning true again still refreshes the bindings.
                RaisePropertyChanged("IsEntireMachineBackupTab");
            }
        }

        public bool IsDiskCloneTabVisible
        {
            get
            {
                return isDiskCloneTabVisible;
            }
            set
            {
                if (isDiskCloneTabVisible != value)
                {
                    isDiskCloneTabVisible = value;
                    RaisePropertyChanged("IsDiskCloneTabVisible");
                }
            }
        }

        public bool IsDriveImageTab
        {
            get
            {
                return isDriveImageTab;
            }
            set
            {
                if (isDriveImageTab != value)
                {
                    isDriveImageTab = value;
                    // Only switching on writes 1 to the service. Switching off leaves the
                    // service's selection as it was, and the other sub-tab flags are never cleared
                    // here.
                    if (value)
                        DiskImageViewModelService.Instance.DiskImageBackupSelected = 1;
                }
                RaisePropertyChanged("IsDriveImageTab");
            }
        }

        public bool IsSystemImageTab
        {
            get
            {
                return isSystemImageTab;
            }
            set
            {
                if (isSystemImageTab != value)
                {
                    isSystemImageTab = value;
                    // Same pattern as the drive-image flag, but writes 2 when turned on.
                    if (value)
                        DiskImageViewModelService.Instance.DiskImageBackupSelected = 2;
                }
                RaisePropertyChanged("IsSystemImageTab");
            }
        }


        public bool IsRestoreDriveImageTab
        {
            get
            {
                return isRestoreDriveImageTab;
            }
            set
            {
                if (isRestoreDriveImageTab != value)
                {
                    isRestoreDriveImageTab = value;
                    // Same pattern, writing 3 when turned on.
                    if (value)
                        DiskImageViewModelService.Instance.DiskImageBackupSelected = 3;
                }
                RaisePropertyChanged("IsRestoreDriveImageTab");
            }
        }

        public bool IsOsSystemImageTab
        {
            get
            {
                return isOsSystemImageTab;
            }
            set
            {
                if (isOsSystemImageTab != value)
                {
                    isOsSystemImageTab = value;
                    // Same pattern, writing 4 when turned on.
                    if (value)
                        DiskImageViewModelService.Instance.DiskImageBackupSelected = 4;
                }
                RaisePropertyChanged("IsOsSystemImageTab");
            }
        }

        public bool IsDiskCloneProgressVisible
        {
            get
            {
                return isDiskCloneProgressVisible;
            }
            set
            {
                if (isDiskCloneProgressVisible != value)
                {
                    isDiskCloneProgressVisible = value;
                    RaisePropertyChanged("IsDiskCloneProgressVisible");
                }
            }
        }

        #endregion Properties

        #region ICommand Methods

        /// <summary>
        /// When the clone area is visible, returns to the selection panel by hiding both tabs.
        /// Otherwise it takes the entire-machine path.
        /// </summary>
        public void ViewSelectionScreen()
        {
            try
            {
                if (IsCloneBackupVisible)
                {
                    IsEntireMachineTabVisible = false;
                    IsC2CSelectionVisible = true;
                    IsDiskCloneTabVisible = false;
                }
                else
                {
                    // Runs the same OS check as the entire-machine command, so this may show a
                    // popup and leave the visibility flags unchanged.
                    EMBCommandExecute(new object());
                }
            }
            catch (Exception)
            {

            }
        }

        void GoToRestoreCommandExecute()
        {
            try
            {
                // Switching to the restore screen is handled by the shared ViewModelService rather
                // than by flags on this class.
                ViewModelServices.ViewModelService.Instance.SetRestoreVisibility(true);
            }
            catch (Exception)
            {

            }
        }

        void GoToRestoreMediaBuilderCommandExecute()
        {
            try
            {
                // Process.Start with a web address hands opening it to the shell. Any failure is
                // swallowed by the empty catch.
                Process.Start("https://downloads.example/ISO/RestoreMediaBuilderSetup.exe");
            }
            catch
            {

            }
        }


        void EMBCommandExecute(object o)
        {
            try
            {
                // Visibility changes only when the check passes. On failure the check has already
                // shown its popup.
                if (CheckValidforEMB())
                {
                    IsEntireMachineTabVisible = true;
                    IsC2CSelectionVisible = false;
                    IsDiskCloneTabVisible = false;
                }
            }
            catch (Exception)
            {

            }

        }

        void DiskCloneCommandExecute(object o)
        {
            try
            {
                // The whole switch is skipped while CheckServerRestoreProgress reports true, and
                // no message is shown here in that case.
                if (!ViewModelServices.ViewModelService.Instance.CheckServerRestoreProgress())
                {
                    // Must run before the default below so that a saved operation type wins.
                    // Example: a saved "RestoreHDD" turns on IsOsSystemImageTab, so the
                    // drive-image default is not applied.
                    SetDiskCloneScreenDuringProgress();
                    if (!IsDriveImageTab && !IsSystemImageTab && !IsRestoreDriveImageTab && !IsOsSystemImageTab)
                        IsDriveImageTab = true;
                    IsDiskCloneTabVisible = true;
                    IsC2CSelectionVisible = false;
                    IsEntireMachineTabVisible = false;
                }
            }
            catch (Exception)
            {

            }
        }

        private void SetDiskCloneScreenDuringProgress()
        {
            try
            {
                // Starts empty, so if the read leaves it untouched no branch matches and no
                // sub-tab changes.
                string itemValue = string.Empty;

                ObjUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DiskImageOpType", ref itemValue);
                // Comparisons are exact and case-sensitive. "DummyProgressBackup" enters this
                // branch but matches neither inner test, so no sub-tab is set and the caller's
                // drive-image default applies unless a sub-tab is already on.
                if (itemValue.Equals("Backup") || itemValue.Equals("BackupHDD") || itemValue.Equals("DummyProgressBackup"))
                {
                    if (itemValue.Equals("Backup"))
                        IsDriveImageTab = true;
                    else if (itemValue.Equals("BackupHDD"))
                        IsSystemImageTab = true;
                }
                else if (itemValue.Equals("Restore"))
                    IsRestoreDriveImageTab = true;

                else if (itemValue.Equals("RestoreHDD"))
                    IsOsSystemImageTab = true;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns false only after showing the info popup. It returns true otherwise, including
        /// when the outer try catches an exception.
        /// </summary>
        private bool CheckValidforEMB()
        {
            try
            {
                double osVersion;

                string osName = string.Empty;

                double version = 0;

                // The helper returns the version and fills osName through the ref argument. osName
                // starts empty in case it is not filled.
                version = ObjUtil.GetOsVersionEMB(ref osName);

                ObjUtil.Write_UITrace("DiskImageForm.pnlEMB_Click: os version is " + version.ToString());

                try
                {
                    // The registry is consulted only when the helper reports exactly 0.
                    if (version == 0)
                    {
                        ObjUtil.Write_Trace("DiskImageForm.pnlEMB_Click: version = 0.0");

                        object Value = null;

                        string Minor = string.Empty;

                        Value = IDComponent.Utility.Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMajorVersionNumber");

                        if (Value != null)
                        {
                            version = Convert.ToDouble(Value.ToString());

                            Value = IDComponent.Utility.Util.ReadFromRegistry("HKEY_LOCAL_MACHINE", "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", "CurrentMinorVersionNumber");

                            if (Value != null)
                            {
                                Minor = Value.ToString();

                                // The minor number is added as tenths. Example: major 6 and minor
                                // 3 give 6.3. If the minor value is absent, version stays at the
                                // major number, such as 10.
                                version = version + (Convert.ToDouble(Minor) / 10);
                            }
                        }

                        ObjUtil.Write_UITrace("CheckValidforEMB: After reading registry. version = " + Convert.ToString(version));
                    }
                }
                catch (Exception ex)
                {
                    // Here version keeps whatever it held before the throw, for example the major
                    // number when the minor conversion failed, and the checks below still run.
                    ObjUtil.Write_UITrace("Error in CheckValidforEMB: version = 0.0" + ex.ToString());

                }

                osVersion = version;

                // Example: 6.0, or a version still at 0 because the registry had no major value,
                // is rejected here. 6.1 goes on to the next check, and 10 passes both.
                if (osVersion <= 6)
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_CLONE_WIN7_ONLY"), PopupType.Info);
                    return false;
                }

                // Exact floating-point equality with 6.1, which also requires osName to contain
                // "7". A 6.1 result with an empty osName is therefore rejected.
                if (osVersion == 6.1 && !osName.Contains("7"))
                {
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizationString("MSG_POPUP_CLONE_WIN7_ONLY"), PopupType.Info);
                    return false;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in CheckValidforEMB: " + ex.ToString());
            }
            return true;
        }
        #endregion ICommand Methods
    }
}
