using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BriveDor.ViewModels.ViewModelServices
{
    /// <summary>ViewModelService members the backup grid and its progress use.</summary>
    public sealed partial class ViewModelService
    {
        public delegate void UpdateSchedulerForFirstLoginHandler();
        public delegate void LoginStatusHandler(bool status);
        public delegate void BackupContentLockedHandler();
        public delegate void MappedDriveVisibilityHandler(List<string> networkItems);
        public delegate void OnlineTreeVieItemsHandler(List<string> networkItems);
        public delegate void ForceStopLocalBackupHandler();
        public delegate void BackupRestartHandler(string backupSetName);
        public delegate void UpdateWarningMessageVisibilityHandler();
        public delegate void RefreshBackupSetHandler();
        public delegate void LanguageChangedHandler();

        /// <summary>The default set is created after the first sign-in: raised with DefaultBackupsetCreation (RaiseDefaultBackupsetCreation).</summary>
        public event UpdateSchedulerForFirstLoginHandler CreateDefaultBackupsetForFirstLogin
        {
            add { DefaultBackupsetCreation += new FirstLoginHandler(value); }
            remove { DefaultBackupsetCreation -= new FirstLoginHandler(value); }
        }
        public event LoginStatusHandler LoginStatusReceived;
        public event BackupContentLockedHandler BackupContentLocked;
        public event MappedDriveVisibilityHandler MappedDriveVisibilityStatusReceived;
        public event OnlineTreeVieItemsHandler UpdateOnlineTreeviewItems;
        public event ForceStopLocalBackupHandler ForceStopBackup;
        public event BackupRestartHandler BackupRestartEvent;
        public event UpdateWarningMessageVisibilityHandler UpdateWarningMessageVisibility;
        public event RefreshBackupSetHandler RefreshBackupset;
        public event LanguageChangedHandler ApplicationLanguageChanged;
        /// <summary>Raised by SetSchedulerVisibility: show or hide the scheduler for that set (last flag: opened from the backup grid).</summary>
        public event Action<bool, string, bool> SchedulerVisibilityChanged;
        /// <summary>Raised with whether the desktop-location setting may be edited (not while a backup runs).</summary>
        public event Action<bool> EditableDesktopLocation;

        /// <summary>Backup progress shown on the main grid: 0 when the progress grid shows, -1 while it is hidden.</summary>
        public int BackupProgressValue { get; set; } = -1;
        public bool IsBackupStopped { get; set; }
        public bool IsOnlineBackupSet { get; set; }
        public bool IsUpgradeRequired { get; set; }
        /// <summary>The user is signed in (set with the sign-in result by RaiseLoginStatus).</summary>
        public bool LoginStatus { get; private set; }
        /// <summary>The user chose to see the log from an operation summary.</summary>
        public bool IsViewLogClicked { get; set; }
        public int ProcessID { get; } = Process.GetCurrentProcess().Id;

        /// <summary>The signed-in account is a Ralvabex account (server profile flag "RALVABEX").</summary>
        public bool IsRalvabexAccount
        {
            get
            {
                string value = string.Empty;
                ObjUtil.ReadUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + GlobalOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "RALVABEX", ref value);
                return value == "1";
            }
        }

        private List<string> networkItems = new List<string>();

        /// <summary>The mapped-drive set's items; setting them tells the mapped-drive grid.</summary>
        public List<string> NetworkItems
        {
            get { return networkItems; }
            set
            {
                networkItems = value ?? new List<string>();
                MappedDriveVisibilityStatusReceived?.Invoke(networkItems);
                UpdateOnlineTreeviewItems?.Invoke(networkItems);
            }
        }

        /// <summary>
        /// Checks the licence state of the signed-in account as written at sign-in (its server profile's
        /// "ACCSTATUS" and "ACCBLOCKED"): a cancelled, expired or blocked account, or one whose state
        /// is not there, is refused.
        /// </summary>
        public bool VerifyLicense()
        {
            string userName = BriveDor.ViewModels.Utility.CurrentUserData.Username;
            if (string.IsNullOrEmpty(userName))
                return false;
            string accountStatus = string.Empty, blocked = string.Empty;
            if (ObjUtil.CheckForCancelAccount(userName, string.Empty, ref accountStatus))
                return false;
            ObjUtil.ReadUserServerProfile(userName, "ACCBLOCKED", ref blocked);
            return !string.IsNullOrEmpty(accountStatus) && !string.Equals(blocked.Trim(), "y", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The service stopped: no backup runs any more; the grids stop theirs.</summary>
        public void HandleServiceStop()
        {
            IsBackupInProgress = false;
            IsBackupStopped = true;
            RaiseStopBackup(true, string.Empty);
        }

        public void SetSchedulerVisibility(bool isVisible, string backupSetName, bool fromBackupGrid = false)
        {
            SchedulerVisibilityChanged?.Invoke(isVisible, backupSetName, fromBackupGrid);
        }

        public void RaiseWarningMessageVisibility() { UpdateWarningMessageVisibility?.Invoke(); }
        public void RaiseEditableDesktopLocation(bool isBackupRunning) { EditableDesktopLocation?.Invoke(!isBackupRunning); }
        public void RaiseLoginStatus(bool status) { LoginStatus = status; LoginStatusReceived?.Invoke(status); }
    }
}
