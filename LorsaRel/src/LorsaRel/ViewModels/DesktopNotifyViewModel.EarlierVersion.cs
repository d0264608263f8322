/*
 * Builds the text and visibility state of the backup pop-up from values kept in shared and
 * per-user profile files, which are read and written through ObjUtil.
 * ShowBackupNotificationScreen1 turns the stored ErrMsg code and the file counts into a message,
 * then SetVisibilityForGrids picks a layout on the window's DataContext. SetErrorMessage leads
 * through SetErrorMessageIfOperationFailed to GetTimeDiffNotification, which raises missed-backup
 * alerts from stored time stamps and moves Popup_Time forward when one fires. State is widely
 * shared: TrayViewModelService.Instance.desktopViewModel, the profile keys, and the static
 * IBWINSERVERINI name, which the constructor must load before any path is built.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using IDComponent;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;
using LorsaRel.Views;
using LorsaRel.ViewModels.Utility;
using LorsaRel.View_Models;
using LorsaRel.Views.Windows;
using System.Globalization;
using IDComponent.TCP;
using IDUserControlLib.ViewModels.Utility;
using LorsaRel.ViewModels.TCP;

using ResourceDictionary = IDComponent.AppResource.ResourceDictionary;

namespace LorsaRel.ViewModels
{
    /// <summary>
    /// View model behind the desktop pop-up that reports the last scheduled backup or restore. Its
    /// texts, counts and visibility flags are filled from the shared profile files. Most methods
    /// write to a passed-in view model, usually the pop-up window's DataContext, rather than to
    /// this instance.
    /// </summary>
    public class DesktopNotifyViewModel : BaseViewModel
    {
        private string loggedInUser;
        private RelayCommand updateQuota;
        private RelayCommand reactivateAccountCommand;
        private RelayCommand closePopUp;
        private RelayCommand upgardeSpace;
        private RelayCommand moreCmnd;
        private string userProfile;
        /// <summary>
        /// Backing field for CancelledAccount. The status layout sets it for "C" or "E" account
        /// flags, CheckAndSetErrorMessage sets it on the shared model when cancellation words
        /// appear, and ShowBackupNotificationScreen1 clears it after a login change.
        /// </summary>
        private bool cancelledAccount;
        private string quotaDetails;
        private string moreStorage;
        private string filesConsideredForBackup;
        private string statusTitle;
        private string filesAlreadyPresentInAccount;
        private string filesFailedToBackup;
        private string filesBackedUpNow;
        private string scheduledTime;
        private string errorMessage;
        private string quotaUsed;
        private string totalQuota;
        private bool quotaExceeded;
        private string syncUpdateStatus;        
        private string totalFiles;
        private string alreadyPresentFiles;
        private string backedFiles;
        private string filesFailed;
        private bool errFilesVisibility;
        private bool alreadyPresentFilesVisibility;
        private bool filesConsideredForBackupVisibility;
        private bool filesBackedUpNowVisibility;
        private bool statsVisible;
        private bool isDontShowNotificationSelected;
        /// <summary>
        /// Backing field for Is7daysalert. GetTimeDiffNotification sets it to true for
        /// missed-backup style codes such as MISSEDBACKUP, NOBACUPSETDATA_, LOGINFAILED_BLOCKED,
        /// LOGINFAILED_PWD_RESET and SERVICENOTRUNNING, and for an empty notify message.
        /// </summary>
        private bool is7daysalert;
        /// <summary>
        /// Set at the start of SetVisibilityForGrids as the inverse of its is7daysalert argument.
        /// It is read only in the error layout, where true shows the "don't show" check box row and
        /// false hides it.
        /// </summary>
        private bool ShowCheckBox;
        /// <summary>
        /// Refreshed on every SetVisibilityForGrids call from CheckforMobileOnlyAcc. When true and
        /// the last job is not local, the pop-up drops all statistics; in the desktop-notification
        /// layout it also forces the upgrade option on and hides the quota line.
        /// </summary>
        private bool bIsMobileOnlyAcc;
        private bool isSubAcc;
        private bool dontShowNotificationVisibility;
        private bool setQuotaDisplay;
        private string quotaPercent;
        private bool syncStatusVisibility;
        private bool upgradeNowVisibility;
        /// <summary>
        /// Becomes true in GetTimeDiffNotification when the next-run text contains "no scheduled
        /// jobs". It then selects the no-scheduled-job variant of the missed-days prefix instead of
        /// the ordinary one.
        /// </summary>
        private bool bNoSchJob = false;
        private bool linkvis;
        private RelayCommand openSendErrorReport;
        /// <summary>
        /// Set by GetTimeDiffNotification once the time since the reference stamp reaches 2 whole
        /// days (no usable schedule) or 7 (schedule present). It opens the alert path even when
        /// Notify_Err is not "1", and it also lets the hourly throttle check pass.
        /// </summary>
        private bool bNoSchBackup = false;
        /// <summary>
        /// Whole days used in the missed-backup texts, truncated from the elapsed span. A value of
        /// zero or less stops the alert before Popup_Time is rewritten, so the next check can fire
        /// again.
        /// </summary>
        private double nDiffDays = 0;


        #region Variable definition
        private string sSchedulerDateTime = "";
        private string sSmallDate = "";
        private string sBackupsetname = "";
        private string userQuota = string.Empty;        
        private string strTempUsrName = "";        
        private bool bShowDesktopNotification = true;
        /// <summary>
        /// Monitor object used by UpgradeAccount so that only one upgrade request runs at a time
        /// across the worker threads started by the upgrade command.
        /// </summary>
        private object lockUpgradeButton = new object();
        /// <summary>
        /// Holds the localized prefix of the missed-days message. It is reset on each alert and
        /// chosen by bNoSchJob before the notify code is matched, so every missed-days text starts
        /// with the current prefix.
        /// </summary>
        private string TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST = string.Empty;
        private string strNextTrfValue = "";

        /// <summary>
        /// Backing field for the avatar letter shown in the pop-up, filled from the upper-cased
        /// first character of the user name.
        /// </summary>
        private string loggedInUser1stLetter;       
        #endregion


        #region "Properties"
       
        /// <summary>
        /// Win32 lookup of a top-level window. With a null class name only the window title has to
        /// match; a zero result means no such window exists, which OpenSendErrorReportCommand tests
        /// before creating one.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern int FindWindow(string lpClassName, string lpWindowName);
      
        /// <summary>
        /// Win32 call that brings the window with the given handle to the front. SetLastError lets
        /// a failure code be read through the marshaller after the call.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        static extern bool SetForegroundWindow(int hWnd);

        /// <summary>
        /// Name of the common data folder, loaded from resources by the constructor. Profile paths
        /// are built as AppPath plus this folder, and per-user files sit one folder deeper under
        /// the user name.
        /// </summary>
        public string IBCOMMON { get; private set; }

        /// <summary>
        /// File name of the shared profile that holds machine-wide keys such as UserName, ErrMsg,
        /// LastSchBkpset, CURRBACC and the job counters read by SetNotificationVariableCounts.
        /// </summary>
        public string IBWINIDRIVEINI { get; private set; }

        /// <summary>
        /// Section name used with almost every profile read and write in this class; only the sync
        /// keys SyncEnabled and ShowSyncNotify use a "Sync" section instead.
        /// </summary>
        public string ELMERAIDRIVE { get; private set; }

        /// <summary>
        /// File name of the schedule data read by CheckforEmptySchJob from the common folder, one
        /// job per line.
        /// </summary>
        public string SCHDATAFILE { get; private set; }

        private string sDesktopName = "";
        /// <summary>
        /// File name of the per-user server profile (plan, quota, sub-account and notify keys).
        /// Being static, it is shared by every instance, and each constructor call loads it again
        /// from resources.
        /// </summary>
        public static string IBWINSERVERINI { get; private set; }

        /// <summary>
        /// User name taken from the shared profile. The setter raises the change event only when
        /// the value differs, so repeated identical assignments cause no rebinding.
        /// </summary>
        public string LoggedInUser
        {
            get
            {
                return loggedInUser;
            }

            set
            {
                if (loggedInUser != value)
                {
                    loggedInUser = value;
                    this.RaisePropertyChanged("LoggedInUser");
                }
            }
        }

        public string UserQuota
        {
            get
            {
                return userQuota;
            }

            set
            {
                if (userQuota != value)
                {
                    userQuota = value;
                    this.RaisePropertyChanged("UserQuota");
                }
            }
        }

        #endregion

        public delegate void CloseApp();
        /// <summary>
        /// Raised by the close command. A handler must be attached before the command runs, because
        /// ClosePopUpCommand invokes the event without a null check.
        /// </summary>
        public event CloseApp CloseAppEvent;



        /// <summary>
        /// Each command property creates its RelayCommand on first read and caches it in the
        /// backing field; assigning the property replaces the cached instance, and the next read
        /// returns the replacement.
        /// </summary>
        public RelayCommand UpdateQuota
        {
            get
            {
                if (updateQuota == null)
                {
                    updateQuota = new RelayCommand(UpdateQuotaCommand);
                }

                return updateQuota;
            }

            set
            {
                updateQuota = value;
            }
        }

        /// <summary>
        /// Opens the reactivation link for the logged-in user through
        /// ReactivateAccountCommandExecute.
        /// </summary>
        public RelayCommand ReactivateAccountCommand
        {
            get
            {
                if (reactivateAccountCommand == null)
                {
                    reactivateAccountCommand = new RelayCommand(ReactivateAccountCommandExecute);
                }

                return reactivateAccountCommand;
            }

            set
            {
                reactivateAccountCommand = value;
            }
        }

        /// <summary>
        /// Raises CloseAppEvent through ClosePopUpCommand.
        /// </summary>
        public RelayCommand ClosePopUp
        {
            get
            {
                if (closePopUp == null)
                {
                    closePopUp = new RelayCommand(ClosePopUpCommand);
                }

                return closePopUp;
            }

            set
            {
                this.closePopUp = value;
            }
        }

        /// <summary>
        /// Starts UpgradeAccount on a worker thread; repeated clicks are filtered there by
        /// lockUpgradeButton.
        /// </summary>
        public RelayCommand UpgardeSpace
        {
            get
            {
                if (upgardeSpace == null)
                {
                    upgardeSpace = new RelayCommand(UpgardeSpaceCommand);
                }

                return upgardeSpace;
            }

            set
            {
                this.upgardeSpace = value;
            }
        }


        /// <summary>
        /// Opens the file named by the SessionFile key through MorecmndExecute.
        /// </summary>
        public RelayCommand MoreCmnd
        {
            get
            {
                if (moreCmnd == null)
                {
                    moreCmnd = new RelayCommand(MorecmndExecute);
                }

                return moreCmnd;
            }

            set
            {
                this.moreCmnd = value;
            }
        }
        /// <summary>
        /// Profile name used to build per-user paths in the desktop-notification layout, in
        /// SetErrorMessage and in UpgradeAccount. Unlike LoggedInUser, the setter raises the change
        /// event on every assignment, even an unchanged one.
        /// </summary>
        public string UserProfile
        {
            get
            {
                return this.userProfile;
            }

            set
            {
                userProfile = value;
                this.RaisePropertyChanged("UserProfile");
            }
        }

        /// <summary>
        /// Raises its change event only on a real change, so clearing an already false flag does
        /// not notify bindings.
        /// </summary>
        public bool CancelledAccount
        {
            get
            {
                return cancelledAccount;
            }

            set
            {
                if (cancelledAccount != value)
                {
                    cancelledAccount = value;
                    RaisePropertyChanged("CancelledAccount");
                }
            }
        }

        /// <summary>
        /// Quota text. InitializeResources builds it from TotalQuota, and the bShowUpgrade1 path of
        /// the desktop-notification layout replaces it with the used-and-allowed message when the
        /// count rows give way to the upgrade texts.
        /// </summary>
        public string QuotaDetails
        {
            get
            {
                return this.quotaDetails;
            }

            set
            {
                quotaDetails = value;
                this.RaisePropertyChanged("QuotaDetails");
            }
        }

        /// <summary>
        /// Text under the upgrade option; InitializeResources sets the default wording and the
        /// bShowUpgrade1 path swaps in the further-backup message.
        /// </summary>
        public string MoreStorage
        {
            get
            {
                return this.moreStorage;
            }

            set
            {
                moreStorage = value;
                this.RaisePropertyChanged("MoreStorage");
            }
        }

        /// <summary>
        /// Label text for the considered-files row, not the count itself. InitializeResources sets
        /// the backup wording and ChangeDisplayTextToRestore may replace it with restore wording.
        /// </summary>
        public string FilesConsideredForBackup
        {
            get
            {
                return this.filesConsideredForBackup;
            }

            set
            {
                this.filesConsideredForBackup = value;
                this.RaisePropertyChanged("FilesConsideredForBackup");
            }
        }

        /// <summary>
        /// Pop-up heading. InitializeResources writes a fixed English title, and
        /// ChangeDisplayTextToRestore then writes the localized backup, restore, local or Express
        /// title when it runs afterwards.
        /// </summary>
        public string StatusTitle
        {
            get
            {
                return this.statusTitle;
            }

            set
            {
                statusTitle = value;
                this.RaisePropertyChanged("StatusTitle");
            }
        }

        /// <summary>
        /// Label of the already-present row; restore jobs get location wording and local or Express
        /// jobs get device wording from ChangeDisplayTextToRestore.
        /// </summary>
        public string FilesAlreadyPresentInAccount
        {
            get
            {
                return this.filesAlreadyPresentInAccount;
            }

            set
            {
                this.filesAlreadyPresentInAccount = value;
                this.RaisePropertyChanged("FilesAlreadyPresentInAccount");
            }
        }

        /// <summary>
        /// Label of the failed row, switched between backup and restore wording by
        /// ChangeDisplayTextToRestore.
        /// </summary>
        public string FilesFailedToBackup
        {
            get
            {
                return this.filesFailedToBackup;
            }

            set
            {
                this.filesFailedToBackup = value;
                this.RaisePropertyChanged("FilesFailedToBackup");
            }
        }

        public string FilesBackedUpNow
        {
            get
            {
                return this.filesBackedUpNow;
            }

            set
            {
                this.filesBackedUpNow = value;
                this.RaisePropertyChanged("FilesBackedUpNow");
            }
        }

        /// <summary>
        /// Main line of the pop-up. Depending on the layout it holds the next-run text with an
        /// optional cutoff note in front, the error message, or the cancelled-account message.
        /// </summary>
        public string ScheduledTime
        {
            get
            {
                return this.scheduledTime;
            }

            set
            {
                scheduledTime = value;
                this.RaisePropertyChanged("ScheduledTime");
            }
        }

        /// <summary>
        /// Error text chosen by the code tables or by the missed-backup check. It raises only on
        /// change and is cleared at the start of each notification and error flow, so a stale
        /// message does not survive.
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }

            set
            {
                if (errorMessage != value)
                {
                    errorMessage = value;
                    this.RaisePropertyChanged("ErrorMessage");
                }
            }
        }

        public string QuotaUsed
        {
            get
            {
                return this.quotaUsed;
            }

            set
            {
                quotaUsed = value;
                this.RaisePropertyChanged("QuotaUsed");
            }
        }

        /// <summary>
        /// Total quota text. InitializeResources appends it to the protected-up-to message only
        /// when it is not empty.
        /// </summary>
        public string TotalQuota
        {
            get
            {
                return this.totalQuota;
            }

            set
            {
                totalQuota = value;
                this.RaisePropertyChanged("TotalQuota");
            }
        }      
       

        public bool QuotaExceeded
        {
            get
            {
                return this.quotaExceeded;
            }

            set
            {
                quotaExceeded = value;
                this.RaisePropertyChanged("QuotaExceeded");
            }
        }

        /// <summary>
        /// Sync status line, written by the service event handler on this instance and by
        /// UpdateSyncStatus on the shared model.
        /// </summary>
        public string SyncUpdateStatus
        {
            get
            {
                return syncUpdateStatus;
            }

            set
            {
                syncUpdateStatus = value;
                this.RaisePropertyChanged("SyncUpdateStatus");
            }
        }

        /// <summary>
        /// Considered-files count as text. SetVisibilityForGrids blanks it and hides its row when
        /// the count is zero in the layouts that show counts.
        /// </summary>
        public string TotalFiles
        {
            get
            {
                return this.totalFiles;
            }

            set
            {
                totalFiles = value;
                this.RaisePropertyChanged("TotalFiles");
            }
        }

        /// <summary>
        /// Count texts for already-present, backed-up and failed files.
        /// ShowBackupNotificationScreen1 writes them first, and SetVisibilityForGrids writes them
        /// again in the layouts that show counts.
        /// </summary>
        public string AlreadyPresentFiles
        {
            get
            {
                return this.alreadyPresentFiles;
            }

            set
            {
                alreadyPresentFiles = value;
                this.RaisePropertyChanged("AlreadyPresentFiles");
            }
        }

        public string BackedFiles
        {
            get
            {
                return this.backedFiles;
            }

            set
            {
                backedFiles = value;
                this.RaisePropertyChanged("BackedFiles");
            }
        }

        public string FilesFailed
        {
            get
            {
                return this.filesFailed;
            }

            set
            {
                filesFailed = value;
                this.RaisePropertyChanged("FilesFailed");
            }
        }

        /// <summary>
        /// Visibility of the failed-files row. The desktop-notification layout shows it only for a
        /// positive failed count and the bShowUpgrade1 path hides it again.
        /// </summary>
        public bool ErrFilesVisibility
        {
            get
            {
                return errFilesVisibility;
            }

            set
            {
                errFilesVisibility = value;
                this.RaisePropertyChanged("ErrFilesVisibility");
            }
        }

        /// <summary>
        /// Visibility of the already-present row. It is hidden for unencrypted advanced local sets
        /// and when the upgrade texts replace the count rows.
        /// </summary>
        public bool AlreadyPresentFilesVisibility
        {
            get
            {
                return alreadyPresentFilesVisibility;
            }

            set
            {
                alreadyPresentFilesVisibility = value;
                this.RaisePropertyChanged("AlreadyPresentFilesVisibility");
            }
        }

        public bool FilesConsideredForBackupVisibility
        {
            get
            {
                return filesConsideredForBackupVisibility;
            }

            set
            {
                filesConsideredForBackupVisibility = value;
                this.RaisePropertyChanged("FilesConsideredForBackupVisibility");
            }
        }

        public bool FilesBackedUpNowVisibility
        {
            get
            {
                return filesBackedUpNowVisibility;
            }

            set
            {
                filesBackedUpNowVisibility = value;
                this.RaisePropertyChanged("FilesBackedUpNowVisibility");
            }
        }

        /// <summary>
        /// Visibility of the whole statistics block. Layout code, SetErrorMessage and the service's
        /// BackupStatusVisible event all write it, so the last writer wins.
        /// </summary>
        public bool StatsVisible
        {
            get
            {
                return statsVisible;
            }

            set
            {
                statsVisible = value;
                this.RaisePropertyChanged("StatsVisible");
            }
        }

        /// <summary>
        /// Check box state. A change writes the inverted flag to the profile before the change
        /// event is raised, so a binding update is persisted at once.
        /// </summary>
        public bool IsDontShowNotificationSelected
        {
            get
            {
                return this.isDontShowNotificationSelected;
            }

            set
            {
                if (isDontShowNotificationSelected != value)
                {
                    this.isDontShowNotificationSelected = value;

                    // Every change of the check box is written straight to the profile file.
                    UpdateDesktopNotifyInFile();// Save property value in file for next time
                    this.RaisePropertyChanged("IsDontShowNotificationSelected");
                }
            }
        }

        /// <summary>
        /// Writes the desktopnotify key in the shared profile. A failed write is only traced, and
        /// the property keeps its new value in memory.
        /// </summary>
        private void UpdateDesktopNotifyInFile()
        {
            try
            {
                // The stored value is inverted: choosing "don't show" writes "0", and "1" means
                // notifications are enabled.
                this.ObjUtil.WriteUserProfile(AppPath + "\\" + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", this.IsDontShowNotificationSelected ? "0" : "1");
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in UpdateDesktopNotifyInFile " + ex.Message);
            }
        }

        /// <summary>
        /// Unlike most properties here, the setter stores the value without raising a change event.
        /// </summary>
        public bool Is7daysalert
        {
            get
            {
                return this.is7daysalert;
            }

            set
            {
                if (is7daysalert != value)
                {
                    this.is7daysalert = value;
                }
            }
        }
        /// <summary>
        /// Decides whether upgrade is offered from the cached plan and space figures. A missing
        /// user name or any error returns true.
        /// </summary>
        public bool IsShowUpgrade()
        {
            string sUserName = "";
            string sPlan = "";
            string sTmpUSpace = "";
            string sTotalQuota = "";
            string isSubAccount = "";
            string strAccountType = string.Empty;
            string sTmpDataCenter = string.Empty;
            double nUsedSpace = 0;
            double nTotalQuota = 0;

            try
            {
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                if (string.IsNullOrEmpty(sUserName))
                {
                    return true;
                }
                sUserName = sUserName.Trim();

                // The sub-account and account-type checks run before the plan is read, so those
                // accounts return false whatever their quota state.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC", ref isSubAccount);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ACCTYPE", ref strAccountType);
                // Sub-accounts and the "ibwin" account type never get the upgrade option.
                if (isSubAccount.Trim().ToLowerInvariant() == "true" || strAccountType.Trim().ToLowerInvariant() == "ibwin")
                {
                    // This clears the flag on the shared desktopViewModel held by the service,
                    // while the other branches below clear it on this instance.
                    TrayViewModelService.Instance.desktopViewModel.UpgradeNowVisibility = false;
                    return false;
                }
                // Plan, used bytes, total quota and data centre all come from the per-user server
                // profile of the trimmed name.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PLAN", ref sPlan);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "USPACEBYTES", ref sTmpUSpace);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "TQUOTA", ref sTotalQuota);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DATACENTER", ref sTmpDataCenter);

                // Missing byte counts become "0" so the conversion does not throw for an absent
                // key. With both at zero, a Personal or Paid plan counts as at quota, because 0 is
                // not greater than 0.
                if (sTmpUSpace == "")
                {
                    sTmpUSpace = "0";
                }
                if (sTotalQuota == "")
                {
                    sTotalQuota = "0";
                }

                // A non-numeric space value throws here and falls to the catch, which returns
                // true.
                nUsedSpace = Convert.ToInt64(sTmpUSpace);
                nTotalQuota = Convert.ToInt64(sTotalQuota);

                // Business plans and private-cloud data centres are never offered an upgrade.
                if (sPlan.Trim().ToLowerInvariant() == "BUSINESS".ToLowerInvariant() || sTmpDataCenter.ToUpper() == "PRIVATECLOUD")
                {
                    return false;
                }

                else if (sPlan.Trim().ToLowerInvariant() == "Personal".ToLowerInvariant() || sPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant())
                {
                    // Personal and Paid plans see the upgrade only once used space reaches the
                    // total quota.
                    if (nTotalQuota > nUsedSpace)
                    {
                        // Example: a Personal plan with TQUOTA 100 and USPACEBYTES 40 gives 100 >
                        // 40, so the option is hidden on this instance and false is returned.
                        UpgradeNowVisibility = false;
                        return false;
                    }
                }
                // Reached by Paid at or over quota, by Personal at or over quota, and by any other
                // plan text. Paid over quota and Unpaid clear the flag on this instance yet still
                // return true; Personal over quota and unknown plans return true without touching
                // it.
                if ((sPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant()) && (nTotalQuota <= nUsedSpace))
                {
                    this.UpgradeNowVisibility = false;
                    return true;
                }
                else if (sPlan.Trim().ToLowerInvariant() == "Unpaid".ToLowerInvariant())
                {
                    UpgradeNowVisibility = false;
                    return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.IsShowUpgrade(): " + ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Same plan rules, but quota exhaustion comes from the QUOTALIMIT flag instead of byte
        /// counts. An empty name returns true.
        /// </summary>
        public bool IsShowUpgrade(string strUserName, bool bUpdateMainScreen)
        {
            string sPlan = "";
            string sisSubAccount = "";
            bool bIsQuotaExceed = false;
            bool bIsShowUpgrade = true;
            try
            {
                // Only the empty string is caught here. A null name fails at Trim, and the catch
                // answers true as well.
                if (strUserName == "")
                {
                    return true;
                }

                strUserName = strUserName.Trim();

                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC", ref sisSubAccount);
                // Sub-accounts return false before the plan or the quota flag is read.
                if (sisSubAccount.Trim().ToLowerInvariant() == "true".ToLowerInvariant())
                {
                    return false;
                }
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PLAN", ref sPlan);
                // Quota state comes from the QUOTALIMIT flag; a read failure inside
                // CheckforQuotaExceed counts as not exceeded.
                bIsQuotaExceed = CheckforQuotaExceed(strUserName);

                // Trace: Paid without the flag ends false; Paid or Personal with the flag ends
                // true; Business ends false; Unpaid and unknown plans end true because
                // bIsShowUpgrade starts true.
                if (sPlan.Trim().ToLowerInvariant() == "BUSINESS".ToLowerInvariant())
                {
                    bIsShowUpgrade = false;
                }

                else if (sPlan.Trim().ToLowerInvariant() == "Personal".ToLowerInvariant() || sPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant())
                {
                    if (!bIsQuotaExceed)
                    {
                        bIsShowUpgrade = false;
                    }
                }
                if ((sPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant()) && (bIsQuotaExceed != false))
                {
                    bIsShowUpgrade = true;

                }
                else if (sPlan.Trim().ToLowerInvariant() == "Unpaid".ToLowerInvariant())
                {
                    bIsShowUpgrade = true;
                }

                // The service flag is set to true whatever the answer.
                // ShowBackupNotificationScreen1 passes false and leaves it alone.
                if (bUpdateMainScreen == true)
                {
                    TrayViewModelService.Instance.UpdateUpgardeStorageVisibility = true;
                }
                return bIsShowUpgrade;
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.IsShowUpgrade: " + ex.Message);
                return true;
            }

        }

        /// <summary>
        /// Reads QUOTALIMIT from the per-user server profile of the name as given, without
        /// trimming. Any read failure is logged and counts as not exceeded.
        /// </summary>
        public bool CheckforQuotaExceed(string strUserName)
        {
            string sQuotaLimit = string.Empty;

            try
            {
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "QUOTALIMIT", ref sQuotaLimit);

                // Only the exact value "1" after trimming counts as exceeded.
                if (sQuotaLimit.Trim() == "1")
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.CheckforQuotaExceed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Parses the text with the current culture and formats it again with the given standard
        /// format, "g" by default. Unparsable or null input is logged and yields an empty string.
        /// </summary>
        public string ConvertAndGetDateTime(string dateTime, string format = "g")
        {
            string dateStr = string.Empty;

            try
            {
                dateStr = DateTime.Parse(dateTime).ToString(format, CultureInfo.CurrentCulture);
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_UITrace("error in ConvertAndGetDateTime " + ex.Message.ToString());
            }
            return dateStr;
        }

        /// <summary>
        /// Applies one of three layouts to the window's DataContext: "errornotification" shows the
        /// error text, "desktopnotification" shows counts and next run, and "status" shows only the
        /// schedule line. Any other type keeps only the common settings made before the switch.
        /// bShowUpgrade decides the upgrade option; bShowUpgrade1 is read only by the
        /// desktop-notification layout.
        /// </summary>
        public void SetVisibilityForGrids(DesktopNotification notificationObj, String type, long nTotCnt, long nTotSyncCnt, long nTotErrCnt, long nTotBkdCnt, string strNextTransferTime, bool bShowUpgrade, bool bShowUpgrade1, bool is7daysalert = false)
        {
            try
            {
                // A DataContext of another type makes this cast throw, and the outer catch then
                // returns without changing the window.
                var originalViewModel = (DesktopNotifyViewModel)notificationObj.DataContext;
                string strErrMsg = string.Empty;
                string strDontShow = string.Empty;
                bool bIsScheduledJob = false;
                string strLastBkSubset = string.Empty;
                string strUserName = string.Empty;
                string strNotify = string.Empty;
                // Missed-backup alerts hide the "don't show" check box.
                this.ShowCheckBox = !is7daysalert;
                // A stored "1" means notifications are on, so a leftover "don't show" selection is
                // cleared. That setter writes the file again.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "desktopnotify", ref strNotify);
                if (strNotify == "1")
                {
                    if (originalViewModel.IsDontShowNotificationSelected)
                    {
                        originalViewModel.IsDontShowNotificationSelected = false;
                    }
                }
                // The logged-in name from the shared profile drives every per-user read below and
                // is copied into LoggedInUser and UserProfile of the window model.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref strUserName);

                // Runs before InitializeResources, which builds QuotaDetails from whatever
                // TotalQuota holds at that moment.
                TrayViewModelService.Instance.QuotaHelper.GetQuotaValue(strUserName, originalViewModel);
                
                // Resets the row labels to the default backup wording. ChangeDisplayTextToRestore
                // below may then switch them, so the two calls must stay in this order.
                InitializeResources(originalViewModel);
                // Uses the window model's LoggedInUser as it stands before it is reassigned from
                // the profile below; a null value throws at Trim and ends the method in the catch.
                this.bIsMobileOnlyAcc = this.ObjUtil.CheckforMobileOnlyAcc(originalViewModel.LoggedInUser.Trim());
                string SubAccount = string.Empty;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC", ref SubAccount);
                // For the status layout the last set name stays empty, so the local-job test below
                // sees an empty name and the name-suffix test cannot match.
                if (type != "status")
                {
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref strLastBkSubset);
                }

                // Network sets and names ending in "[local]" are treated as local jobs.
                if (ObjUtil.GetBackupsetType(strLastBkSubset, LoggedInUser.Trim()) == BackupSetType.NETWORK || strLastBkSubset.ToLowerInvariant().EndsWith("[local]"))
                {
                    bIsScheduledJob = true;
                }
                // Both names on the window model are refreshed here, after the mobile-only check
                // but before the sync and avatar updates.
                originalViewModel.LoggedInUser = strUserName;
                originalViewModel.UserProfile = strUserName;
                // Sync visibility is decided before the switch; the desktop-notification layout
                // may still hide it through ShowSyncNotify.
                this.UpdateSyncStatus(originalViewModel);
                // Guarded because Substring(0, 1) throws on an empty name.
                if (!string.IsNullOrEmpty(strUserName))
                {
                    originalViewModel.LoggedInUser1stLetter = strUserName.Substring(0, 1).ToUpper();
                }

                // Mobile-only accounts without a local job show no statistics, only the upgrade
                // option.
                if (this.bIsMobileOnlyAcc && !bIsScheduledJob)
                {
                    originalViewModel.StatsVisible = false;
                    originalViewModel.DontShowNotificationVisibility = false;
                    originalViewModel.ErrorMessage = string.Empty;
                    originalViewModel.ScheduledTime = string.Empty;
                    originalViewModel.SyncStatusVisibility = false;
                    originalViewModel.UpgradeNowVisibility = true;
                    return;
                }

                // Defaults for every layout; the switch below narrows them.
                originalViewModel.StatsVisible = true;
                originalViewModel.DontShowNotificationVisibility = true;
                originalViewModel.UpgradeNowVisibility = true;

                // Picks backup, restore, local or Express wording from SCH_JOBTYPE and the last
                // set name.
                ChangeDisplayTextToRestore(originalViewModel);
                // The type is matched case-insensitively after trimming.
                type = type.Trim().ToLowerInvariant();
                switch (type)
                {
                    case "errornotification":
                        // The error layout hides the counts unless the message is one of the two
                        // cases tested below.
                        originalViewModel.StatsVisible = false;

                        // ShowCheckBox was set from is7daysalert at the top, so missed-backup
                        // alerts lose the check box here.
                        if (ShowCheckBox)
                        {
                            originalViewModel.DontShowNotificationVisibility = true;
                        }
                        else
                        {
                            originalViewModel.DontShowNotificationVisibility = false;
                        }
                        // The error text is shown in the schedule line slot, so the next-run text
                        // does not appear in this layout.
                        originalViewModel.ScheduledTime = originalViewModel.ErrorMessage;
                        // bShowUpgrade comes from the caller's upgrade decision;
                        // UpdateVisibilityForRalvabexAccount may still hide the option afterwards.
                        if (bShowUpgrade)
                        {
                            originalViewModel.UpgradeNowVisibility = true;
                        }
                        else
                        {
                            originalViewModel.UpgradeNowVisibility = false;
                        }

                        // Quota and cancelled-operation errors still show the file counts. They
                        // are detected by comparing against the localized texts, so the texts must
                        // match exactly.
                        if (originalViewModel.ErrorMessage == LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA") ||
                            originalViewModel.ErrorMessage == Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_CANCEL"), strLastBkSubset))
                        {
                            originalViewModel.StatsVisible = true;
                            // Example: nTotCnt 0 blanks the considered count and hides its row,
                            // while the already-present and backed-up rows are still shown, even
                            // with zero.
                            if (nTotCnt > 0)
                            {
                                originalViewModel.TotalFiles = Convert.ToString(nTotCnt);
                                originalViewModel.FilesConsideredForBackupVisibility = true;
                            }
                            else
                            {
                                originalViewModel.TotalFiles = string.Empty;
                                originalViewModel.FilesConsideredForBackupVisibility = false;
                            }
                            originalViewModel.AlreadyPresentFiles = Convert.ToString(nTotSyncCnt);
                            originalViewModel.AlreadyPresentFilesVisibility = true;
                            // The failed row is switched on only for a positive count; at zero its
                            // earlier visibility is left as it was.
                            if (nTotErrCnt > 0)
                            {
                                originalViewModel.FilesFailed = Convert.ToString(nTotErrCnt);
                                originalViewModel.ErrFilesVisibility = true;
                            }
                            originalViewModel.BackedFiles = Convert.ToString(nTotBkdCnt);
                            originalViewModel.FilesBackedUpNowVisibility = true;
                        }
                        break;
                    case "desktopnotification":
                        // bShowUpgrade is a parameter, so forcing it true affects only this call:
                        // a mobile-only account sees the upgrade option in this layout unless a
                        // partner plan hides it afterwards.
                        if (this.bIsMobileOnlyAcc)
                        {
                            originalViewModel.SetQuotaDisplay = false;
                            bShowUpgrade = true;
                        }
                        else
                        {
                            string uspace = string.Empty;
                            // This read uses this instance's UserProfile, not the window model's;
                            // a null UserProfile throws at Trim and ends the method in the catch.
                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + UserProfile.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "USPACEBYTES", ref uspace);
                            // The quota line appears only when the used-space byte count is a
                            // number above zero. A non-numeric value throws and is handled by the
                            // outer catch.
                            if (!string.IsNullOrEmpty(uspace) && Convert.ToDouble(Convert.ToInt64(uspace)) > 0)
                            {
                                // Example: USPACEBYTES "2048" gives 2048 > 0 and shows the quota
                                // line; "0" or an empty value leave SetQuotaDisplay as it was.
                                originalViewModel.SetQuotaDisplay = true;
                            }
                        }

                        string strNotifySyncStatus = string.Empty;
                        // ShowSyncNotify "0" hides the sync status even when sync is enabled.
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + UserProfile.Trim() + "\\\\", IBWINSERVERINI, "Sync", "ShowSyncNotify", ref strNotifySyncStatus);
                        if (!string.IsNullOrEmpty(strNotifySyncStatus) && strNotifySyncStatus == "0" && originalViewModel.SyncStatusVisibility)
                        {
                            originalViewModel.SyncStatusVisibility = false;
                        }

                        // This layout clears the schedule line and error text first, then rebuilds
                        // the schedule line from the cutoff note and the next-run text.
                        originalViewModel.ScheduledTime = string.Empty;
                        originalViewModel.StatsVisible = true;
                        originalViewModel.DontShowNotificationVisibility = true;
                        originalViewModel.ErrorMessage = string.Empty;
                        if (nTotCnt > 0)
                        {
                            originalViewModel.TotalFiles = Convert.ToString(nTotCnt);
                            originalViewModel.FilesConsideredForBackupVisibility = true;
                        }
                        else
                        {
                            originalViewModel.TotalFiles = string.Empty;
                            originalViewModel.FilesConsideredForBackupVisibility = false;
                        }
                        originalViewModel.AlreadyPresentFiles = Convert.ToString(nTotSyncCnt);
                        // The failed count is written even when zero; only ErrFilesVisibility
                        // decides whether it shows.
                        originalViewModel.FilesFailed = Convert.ToString(nTotErrCnt);
                        originalViewModel.BackedFiles = Convert.ToString(nTotBkdCnt);
                        string strErrAbortSch = string.Empty;
                        // ABORT_REASON_sch "1" means the backup stopped at its cutoff time, and
                        // that time is put in front of the next-run text.
                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ABORT_REASON_sch", ref strErrAbortSch);// CHECK IF BACKUP ABORTED DUE TO CUTOFF
                        if (!string.IsNullOrEmpty(strErrAbortSch) && strErrAbortSch == "1")
                        {
                            string strCutofftime = string.Empty;
                            // The cutoff time comes from the per-user server profile of the
                            // logged-in name.
                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "CUTOFFTIME_ABORT", ref strCutofftime);
                            try
                            {
                                // Format "g" is short date plus short time. Splitting on spaces
                                // drops the date part; a third part (such as an AM/PM marker) is
                                // kept. An empty result makes the index throw, which is only
                                // logged.
                                string[] strTempVal = ConvertAndGetDateTime(strCutofftime.ToString(), "g").Split(new Char[] { ' ' });
                                // Example: a formatted value with date, time and AM/PM marker
                                // splits into three parts and keeps time and marker joined by two
                                // spaces; a 24-hour format gives two parts and keeps the time
                                // alone.
                                if (strTempVal.Length > 2)
                                    strCutofftime = strTempVal[1] + "  " + strTempVal[2];
                                else
                                    strCutofftime = strTempVal[1];
                            }
                            catch (Exception)
                            {
                                this.ObjUtil.WriteTrayTrace("Error while converting the time");
                            }
                            // The cutoff note ends with a line break so the next-run text starts
                            // on its own line.
                            strErrMsg = LocalizationUtility.GetLocalizedMessage("MSG_CUTOFFTIME_LOG") + strCutofftime + System.Environment.NewLine;
                        }
                        // Without a cutoff abort strErrMsg is still empty, so the line is just the
                        // next-run text passed in.
                        originalViewModel.ScheduledTime = strErrMsg + strNextTransferTime;
                        bool bAdvancedLocalBackupSet = false;
                        bAdvancedLocalBackupSet = CheckIsAdvanceLocalBackup();

                        // Both branches set the same already-present and backed-up rows; the
                        // failed count only decides ErrFilesVisibility.
                        if (nTotErrCnt > 0)
                        {
                            originalViewModel.StatsVisible = true;
                            originalViewModel.ErrFilesVisibility = true;

                            // Unencrypted local image, SQL or VMware sets hide the "already
                            // present" row.
                            if (bAdvancedLocalBackupSet)
                            {
                                originalViewModel.AlreadyPresentFilesVisibility = false;
                                originalViewModel.FilesBackedUpNowVisibility = true;
                            }
                            else
                            {
                                originalViewModel.AlreadyPresentFilesVisibility = true;
                                originalViewModel.FilesBackedUpNowVisibility = true;
                            }
                        }
                        else
                        {
                            originalViewModel.ErrFilesVisibility = false;

                            if (bAdvancedLocalBackupSet)
                            {
                                originalViewModel.AlreadyPresentFilesVisibility = false;
                                originalViewModel.FilesBackedUpNowVisibility = true;
                            }
                            else
                            {
                                originalViewModel.AlreadyPresentFilesVisibility = true;
                                originalViewModel.FilesBackedUpNowVisibility = true;
                            }
                        }
                        if (bShowUpgrade)
                        {
                            originalViewModel.UpgradeNowVisibility = true;

                            // bShowUpgrade1 replaces all count rows with the quota and upgrade
                            // texts.
                            if (bShowUpgrade1)
                            {
                                originalViewModel.FilesConsideredForBackupVisibility = false;
                                originalViewModel.AlreadyPresentFilesVisibility = false;
                                originalViewModel.ErrFilesVisibility = false;
                                originalViewModel.FilesBackedUpNowVisibility = false;

                                originalViewModel.QuotaDetails = LocalizationUtility.GetLocalizedMessage("MSG_USED_ALLOWED_SPACE");

                                originalViewModel.MoreStorage = LocalizationUtility.GetLocalizedMessage("MSG_FUTHER_BACKUP_UPGRADE");
                            }
                        }
                        else
                        {
                            originalViewModel.UpgradeNowVisibility = false;
                        }
                        break;
                    case "status":
                        // The status layout shows only the schedule line: counts and the check box
                        // are hidden and the quota percentage is reset to "0%".
                        originalViewModel.StatsVisible = false;
                        originalViewModel.DontShowNotificationVisibility = false;
                        originalViewModel.ScheduledTime = strNextTransferTime;
                        originalViewModel.ErrorMessage = string.Empty;
                        originalViewModel.QuotaPercent = "0%";

                        string strAccCancFlag = string.Empty;
                        // Reset first so a cancelled state from an earlier call does not linger
                        // when the account is active again.
                        originalViewModel.CancelledAccount = false;
                        // CheckForCancelAccount returns its flag through the ref argument. Only a
                        // true result with "C" or "E" marks the account cancelled; a true result
                        // with any other flag leaves the schedule line and upgrade option as
                        // already set.
                        if (ObjUtil.CheckForCancelAccount(strUserName, "", ref strAccCancFlag))
                        {
                            // "C" and "E" account flags replace the schedule text with the
                            // cancelled message and hide the upgrade option.
                            if (!string.IsNullOrEmpty(strAccCancFlag) && (strAccCancFlag == "C" || strAccCancFlag == "E"))
                            {
                                bShowUpgrade = false;
                                originalViewModel.ScheduledTime = LocalizationUtility.GetLocalizedMessage("MSG_ACCOUNT_CANC");
                                originalViewModel.CancelledAccount = true; //Some extra actions are required for cancelled accounts, so set the flag                             
                                originalViewModel.UpgradeNowVisibility = false;
                            }
                        }
                        else
                        {
                            // These English phrases come from the next-run text and are replaced
                            // with the localized message.
                            if (strNextTransferTime.Contains("No scheduled backup job") || strNextTransferTime.Contains("no scheduled jobs"))
                            {
                                originalViewModel.ScheduledTime = LocalizationUtility.GetLocalizedMessage("MSG_NOT_SCH_ANY_JOBS");
                            }

                            // Outside the cancelled case the caller's decision alone sets the
                            // upgrade option.
                            if (bShowUpgrade)
                            {
                                originalViewModel.UpgradeNowVisibility = true;
                            }
                            else
                            {
                                originalViewModel.UpgradeNowVisibility = false;
                            }
                        }
                        break;
                }

                // Runs last so that a partner plan always ends with the upgrade option hidden,
                // whatever the branches above set.
                UpdateVisibilityForRalvabexAccount(originalViewModel);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.SetVisibiltyForGrids: " + ex.Message);
            }
        }



        /// <summary>
        /// Reads the plan of the logged-in user again and hides the upgrade option for "PARTNER" in
        /// any letter case; other plans leave the flag untouched. Errors are only traced.
        /// </summary>
        private void UpdateVisibilityForRalvabexAccount(DesktopNotifyViewModel viewModel)
        {
            try
            {
                string strPlanTye = string.Empty;
                string sUserName = string.Empty;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PLAN", ref strPlanTye);
                if (strPlanTye.Trim().ToLowerInvariant() == "PARTNER".ToLowerInvariant())
                {
                    viewModel.UpgradeNowVisibility = false;
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.UpdateVisibilityForRalvabexAccount: " + ex.Message);
            }
        }

        /// <summary>
        /// Answers from the shared profile alone: the last scheduled set name picks which
        /// encryption key to read. Image sets must match exactly after trimming, while SQL Server
        /// and VMware sets match by substring, so their suffix does not matter. Any other set, a
        /// flag other than "0", or a read error gives false.
        /// </summary>
        private bool CheckIsAdvanceLocalBackup()
        {
            bool bAdvancedLocalBackupSet = false;
            try
            {
                string SelectedBackupSet = string.Empty;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref SelectedBackupSet);
                // An advanced local set is one of these set kinds stored with its local encryption
                // flag "0".
                if (SelectedBackupSet.Trim() == "IDDiskImageBkset[Local]")
                {
                    // The same variable is reused for the encryption flag, so it is cleared before
                    // the second read.
                    SelectedBackupSet = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DiskImageLocalEnc", ref SelectedBackupSet);
                    if (SelectedBackupSet.Trim() == "0")
                    {
                        bAdvancedLocalBackupSet = true;
                    }
                }
                else if (SelectedBackupSet.Trim() == "IDSystemImageBkset[Local]")
                {
                    SelectedBackupSet = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DiskImageHDDLocalEnc", ref SelectedBackupSet);
                    if (SelectedBackupSet.Trim() == "0")
                    {
                        bAdvancedLocalBackupSet = true;
                    }
                }
                else if (SelectedBackupSet.Trim().Contains("IDSQLServerBkset"))
                {
                    SelectedBackupSet = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQLServerLocalEnc", ref SelectedBackupSet);
                    if (SelectedBackupSet.Trim() == "0")
                    {
                        bAdvancedLocalBackupSet = true;
                    }
                }
                else if (SelectedBackupSet.Trim().Contains("IDVMwareBkset"))
                {
                    SelectedBackupSet = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "VMwareLocalEnc", ref SelectedBackupSet);
                    if (SelectedBackupSet.Trim() == "0")
                    {
                        bAdvancedLocalBackupSet = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.CheckIsAdvanceLocalBackup: " + ex.Message);
            }

            return bAdvancedLocalBackupSet;
        }

        /// <summary>
        /// Sets the five label texts on the given model from the shared profile. A restore job gets
        /// restore wording only; every other job type gets backup wording, then device wording and
        /// a local or Express title when the last set and the current backup account are both
        /// known.
        /// </summary>
        public void ChangeDisplayTextToRestore(DesktopNotifyViewModel vm)
        {
            try
            {
                string strJobType = string.Empty;
                // Uses its own Util instance built from AppPath and ExePath rather than ObjUtil
                // for these reads.
                Util objUTIL = new IDComponent.Utility.Util(AppPath, ExePath);
                objUTIL.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SCH_JOBTYPE", ref strJobType);
                // SCH_JOBTYPE "2" switches all labels to restore wording.
                if (strJobType.Equals("2"))// Restore
                {
                    vm.FilesConsideredForBackup = LocalizationUtility.GetLocalizedMessage("MSG_FILES_CONS_RESTORE");
                    vm.FilesFailedToBackup = LocalizationUtility.GetLocalizedMessage("MSG_FILES_FAIL_RESTORE");
                    vm.FilesBackedUpNow = LocalizationUtility.GetLocalizedMessage("MSG_FILES_NOW_RESTORE");
                    vm.FilesAlreadyPresentInAccount = LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_LOC");
                    vm.StatusTitle = LocalizationUtility.GetLocalizedMessage("MSG_RESTORE_STATUS");
                }
                else// Backup, Image,SQL
                {
                    vm.FilesConsideredForBackup = LocalizationUtility.GetLocalizedMessage("MSG_FILES_CONS_BACKUP");
                    vm.FilesFailedToBackup = LocalizationUtility.GetLocalizedMessage("MSG_FILES_FAIL_BACKUP");
                    vm.FilesBackedUpNow = LocalizationUtility.GetLocalizedMessage("MSG_FILES_NOW_BACKUP");
                    vm.FilesAlreadyPresentInAccount = LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_ACC");
                    vm.StatusTitle = LocalizationUtility.GetLocalizedMessage("MSG_BACKUP_STATUS");

                    //For local backup set
                    string strLastBkSubset = string.Empty;
                    objUTIL.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref strLastBkSubset);
                    if (!string.IsNullOrEmpty(strLastBkSubset))
                    {
                        string sUserName = string.Empty;
                        // The set type is resolved against CURRBACC, the account of the last job,
                        // rather than the logged-in name.
                        objUTIL.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CURRBACC", ref sUserName);
                        if (!string.IsNullOrEmpty(sUserName))
                        {
                            // Local sets, and network sets that are not Express, get device labels
                            // and the local status title. Network Express sets get the Express
                            // title.
                            if ((!strLastBkSubset.Contains("Express") && (objUTIL.GetBackupsetType(strLastBkSubset, sUserName) == BackupSetType.NETWORK)) || strLastBkSubset.ToLowerInvariant().EndsWith("[local]"))
                            {
                                // Example: a set named "Docs[Local]" ends with "[local]" after
                                // lower-casing and takes this branch whatever GetBackupsetType
                                // returns.
                                vm.FilesAlreadyPresentInAccount = LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_DEVC");
                                vm.StatusTitle = LocalizationUtility.GetLocalizedMessage("MSG_LOCAL_BKP_STATUS");
                            }
                            else if (objUTIL.GetBackupsetType(strLastBkSubset, sUserName) == BackupSetType.NETWORK && strLastBkSubset.Contains("Express"))
                            {
                                vm.FilesAlreadyPresentInAccount = LocalizationUtility.GetLocalizedMessage("MSG_FILES_PRESENT_DEVC");
                                vm.StatusTitle = LocalizationUtility.GetLocalizedMessage("MSG_EXPRESS_BKP_STATUS");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.ChangeDisplayTextToRestore: " + ex.Message);
            }
        }

        /// <summary>
        /// For Business, and for Personal or Paid plans under quota, the result is true. For Paid
        /// plans over quota and for Unpaid plans it is true. Errors return false.
        /// </summary>
        public bool GetQuotaExceedMessageStatus(string strUsrName, bool bQuotaExceeded)
        {
            string sPlan = "";
            bool bGetexceedmessagestatus = false;
            try
            {
                // The plan is read for the trimmed name; a null name throws and the catch returns
                // false.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUsrName.Trim() + "\\", IBWINSERVERINI, ELMERAIDRIVE, "PLAN", ref sPlan);
                if (sPlan.Trim().ToLowerInvariant() == "BUSINESS".ToLowerInvariant())
                {
                    bGetexceedmessagestatus = true;
                }

                else if (sPlan.Trim().ToLowerInvariant() == "Personal".ToLowerInvariant() || sPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant())
                {
                    // Trace: Personal over quota skips this return and matches neither later
                    // branch, so it ends false; Business continues past here and keeps true
                    // because it is neither Paid nor Unpaid.
                    if (!bQuotaExceeded)
                    {
                        bGetexceedmessagestatus = true;
                        return bGetexceedmessagestatus;
                    }
                }
                if (sPlan.Trim().ToLowerInvariant() == "Paid".ToLowerInvariant())
                {
                    if (bQuotaExceeded)
                    {
                        bGetexceedmessagestatus = true;

                    }
                }
                else if (sPlan.Trim().ToLowerInvariant() == "Unpaid".ToLowerInvariant())
                    bGetexceedmessagestatus = true;

                return bGetexceedmessagestatus;
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.GetQuotaExceedMessageStatus: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Handler for the service's BackupStatusVisible event, subscribed in the constructor; it
        /// sets the statistics block on this instance.
        /// </summary>
        private void Instance_BackupStatusVisible(bool value)
        {
            this.StatsVisible = value;
        }

        /// <summary>
        /// Marks the shared desktopViewModel, not this instance, when the logged-in user is a
        /// sub-account. It only sets the flags to true, so a non-sub-account leaves earlier values
        /// in place.
        /// </summary>
        private void IsSubAccount()
        {

            try
            {
                string strSubAccount = string.Empty;
                string sUserName = string.Empty;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "Username", ref sUserName);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SUBACC", ref strSubAccount);
                if (strSubAccount.Trim().ToLowerInvariant() == "true")
                {
                    TrayViewModelService.Instance.desktopViewModel.IsSubAcc = true;
                    // Sub-accounts get the "don't show" row made visible on the shared model.
                    TrayViewModelService.Instance.desktopViewModel.DontShowNotificationVisibility = true;
                }

            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.IsSubAccount: " + ex.Message);
            }
        }
        public bool IsSubAcc
        {
            get
            {
                return isSubAcc;
            }

            set
            {
                isSubAcc = value;
                this.RaisePropertyChanged("IsSubAcc");
            }
        }

        /// <summary>
        /// Visibility of the "don't show" row. Layouts hide it for status and mobile-only views,
        /// and IsSubAccount shows it for sub-accounts.
        /// </summary>
        public bool DontShowNotificationVisibility
        {
            get
            {
                return this.dontShowNotificationVisibility;
            }

            set
            {
                dontShowNotificationVisibility = value;
                this.RaisePropertyChanged("DontShowNotificationVisibility");
            }
        }

        /// <summary>
        /// Shows the quota line. The desktop-notification layout sets it from the used-space bytes
        /// or clears it for mobile-only accounts.
        /// </summary>
        public bool SetQuotaDisplay
        {
            get
            {
                return setQuotaDisplay;
            }

            set
            {
                setQuotaDisplay = value;
                this.RaisePropertyChanged("SetQuotaDisplay");
            }
        }

        /// <summary>
        /// Handler for the service's UpdateSyncUpdateStatusEvent; it writes the message to this
        /// instance and any failure is only traced.
        /// </summary>
        private void Instance_UpdateSyncUpdateStatusEvent(string message)
        {
            try
            {
                SyncUpdateStatus = message;
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.Instance_UpdateSyncUpdateStatusEvent: " + ex.Message);
            }
        }

        /// <summary>
        /// Quota percentage text; it raises only on change, and the status layout resets it to
        /// "0%".
        /// </summary>
        public string QuotaPercent
        {
            get
            {
                return quotaPercent;
            }

            set
            {
                if (quotaPercent != value)
                {
                    quotaPercent = value;
                    RaisePropertyChanged("QuotaPercent");
                }
            }
        }

        /// <summary>
        /// Visibility of the sync line, set by UpdateSyncStatus and possibly cleared by the
        /// ShowSyncNotify check in the desktop-notification layout.
        /// </summary>
        public bool SyncStatusVisibility
        {
            get
            {
                return syncStatusVisibility;
            }

            set
            {
                syncStatusVisibility = value;
                this.RaisePropertyChanged("SyncStatusVisibility");
            }
        }

        /// <summary>
        /// Upgrade option visibility, raising only on change. Several methods write it, and
        /// UpdateVisibilityForRalvabexAccount runs last in SetVisibilityForGrids so a partner plan
        /// ends hidden.
        /// </summary>
        public bool UpgradeNowVisibility
        {
            get
            {
                return upgradeNowVisibility;
            }

            set
            {
                if (upgradeNowVisibility != value)
                {
                    upgradeNowVisibility = value;
                    RaisePropertyChanged("UpgradeNowVisibility");
                }
            }
        }

        public string LoggedInUser1stLetter
        {
            get
            {
                return this.loggedInUser1stLetter;
            }

            set
            {
                this.loggedInUser1stLetter = value;
                this.RaisePropertyChanged("LoggedInUser1stLetter");
            }
        }





        /// <summary>
        /// Returns the current call stack as text; passing true asks for file and line details
        /// where symbols are present.
        /// </summary>
        private static string GetCallStack()
        {
            StackTrace st = new StackTrace(true);

            return st.ToString();
        }

        /// <summary>
        /// Reads SyncEnabled for the logged-in user from the Sync section. Any non-empty value
        /// other than "0" counts as enabled, and the line is shown only when the service already
        /// holds status text; otherwise visibility is left as it was. The status text goes to the
        /// shared desktopViewModel while the visibility goes to the model passed in.
        /// </summary>
        public void UpdateSyncStatus(DesktopNotifyViewModel vm)
        {
            try
            {
                string strSyncEnable = string.Empty;
                string sUserName = string.Empty;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + sUserName + "\\", IBWINSERVERINI, "Sync", "SyncEnabled", ref strSyncEnable);
                if (!string.IsNullOrEmpty(strSyncEnable) && !string.Equals(strSyncEnable, "0"))
                {
                    if (!string.IsNullOrEmpty(TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify))
                    {
                        vm.SyncStatusVisibility = true;
                        TrayViewModelService.Instance.desktopViewModel.SyncUpdateStatus = TrayViewModelService.Instance.SyncUpdateStatusInDesktopNotify;
                    }
                }
                else
                {
                    // When sync is off the line is hidden only if the service already has a shared
                    // model.
                    if (TrayViewModelService.Instance.desktopViewModel != null)
                    {
                        vm.SyncStatusVisibility = false;
                    }
                }
            }
            catch (Exception)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.UpdateSyncStatus ");
            }
        }






        /// <summary>
        /// Reads the SessionFile key and, when it is not blank, starts notepad.exe with the trimmed
        /// path. Start failures are only traced.
        /// </summary>
        private void MorecmndExecute(object obj)
        {
            string strTemp = "";

            try
            {
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SessionFile", ref strTemp);
                if (strTemp.Trim() != "")
                {
                    Process.Start("notepad.exe", strTemp.Trim());
                }
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.MorecmndExecute: " + ex.Message);
            }
        }

        private void UpgardeSpaceCommand(object obj)
        {
            // Runs on a worker thread so opening the upgrade page does not block the UI.
            new Thread(UpgradeAccount).Start();
        }

        private void UpgradeAccount()
        {
            // TryEnter drops repeated clicks while one upgrade request is running. The one-second
            // sleep keeps the lock held a little longer to swallow quick double clicks.
            if (!Monitor.TryEnter(lockUpgradeButton))
                return;
            string sUserName = "";
            try
            {
                // The test uses this instance's UserProfile, but the name passed on is the shared
                // model's UserProfile; with no name here, the logged-in name is read from the
                // shared profile instead.
                if (!string.IsNullOrEmpty(UserProfile))
                {
                    sUserName = TrayViewModelService.Instance.desktopViewModel.UserProfile;
                }
                else
                {
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                }

                // Hands the "upgrade" request and the user name to the service.
                TrayViewModelService.Instance.RaiseCallBriveDorWebLinks("upgrade", sUserName);

            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.UpgradeAccount: " + ex.Message);
            }
            Thread.Sleep(1000);
            // The lock is released on the same worker thread that took it, as Monitor requires.
            Monitor.Exit(lockUpgradeButton);
        }


        private async void UpdateQuotaCommand(object obj)
        {
        }

        private void ClosePopUpCommand(object obj)
        {
            CloseAppEvent();
        }

        /// <summary>
        /// Prepares the error text for a scheduled job: reads the current job type and the last
        /// set, decides whether the job is local, and hands over to
        /// SetErrorMessageIfOperationFailed. Afterwards the statistics are hidden on the given
        /// model and the sub-account flags refreshed on the shared model.
        /// </summary>
        public void SetErrorMessage(DesktopNotifyViewModel viewModel, string strErrString)
        {
            try
            {
                ObjUtil.Write_TrayTrace("SetErrorMessage()");
                bool bIsScheduledJob = false;
                string sLastBk = String.Empty;
                String strOpType = String.Empty;
                // The job-name file is specific to the current profile: its name carries the
                // profile name with special characters stripped.
                ObjUtil.Read_File_ASCII(AppPath + "\\" + IBCOMMON + "\\", "ibwincurjobname_" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + ".txt", ref strOpType);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref sLastBk);
                if (string.IsNullOrEmpty(strOpType)) strOpType = "Backup";
                // The job counts as local for network sets or names ending in "[local]". An empty
                // job-name file means "Backup".
                if (ObjUtil.GetBackupsetType(sLastBk, UserProfile.Trim()) == BackupSetType.NETWORK || sLastBk.ToLowerInvariant().EndsWith("[local]"))
                {
                    bIsScheduledJob = true;
                }

                this.SetErrorMessageIfOperationFailed(viewModel, strErrString, bIsScheduledJob, strOpType);
                // Runs after the message is set, so the counts block is hidden whatever the time
                // check did.
                viewModel.StatsVisible = false;
                IsSubAccount();
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.SetErrorMessage: " + ex.Message);
            }
        }

        private void SetErrorMessageIfOperationFailed(DesktopNotifyViewModel viewModel, string strErrString, bool bIsLocalBackup, string OpType)
        {
            try
            {
                ObjUtil.Write_TrayTrace("SetErrorMessageIfOperationFailed()");

                string sPortableDrive = string.Empty;
                string sPortableNameType = string.Empty;
                string sUserName = String.Empty;
                string sBkpSetEmpty = string.Empty;

                // Clears the old text first, so an earlier error is not shown when no new one
                // applies.
                if (!string.IsNullOrEmpty(viewModel.ErrorMessage))
                {
                    viewModel.ErrorMessage = string.Empty;
                }

                // The error string is passed as the user-name argument; when it is empty,
                // GetTimeDiffNotification falls back to the logged-in name.
                this.GetTimeDiffNotification(strErrString, viewModel);
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.SetErrorMessageIfOperationFailed: " + ex.Message);
            }
        }

        /// <summary>
        /// Read by ShowBackupNotificationScreen1 to drop a cancelled-account state left by the
        /// previous user; nothing in this class assigns it.
        /// </summary>
        public bool IsLoginChanged
        {
            get;
            set;   
        }
        /// <summary>
        /// Builds the drive-not-connected message for the last scheduled set. Branches are tried in
        /// order and the first match wins, so a name that fits two branches takes the earlier one.
        /// Each branch reads a drive letter, formats it as "X:\", and when the first source is
        /// empty reads a fallback and formats again. Example: a stored "E" gives "E:\" in the
        /// message.
        /// </summary>
        private void CheckDriveConnectionStatusForSchBackup(DesktopNotifyViewModel viewModel, string SelectedBackupSet, string strUserName)
        {
            try
            {
                // Sets named "LocalBackupSet_" use the local portable drive key in the final
                // fallback.
                String LocalPortable = "PortableDrive";
                // StartsWith is case-sensitive here, unlike the lower-cased comparisons below.
                if (SelectedBackupSet.StartsWith("LocalBackupSet_"))
                {
                    LocalPortable = "LocalPortableDrive";
                }
                string strLocalBackUpPath;
                string strExpressBackUpPath;
                string strPortable;
                // Names are compared trimmed and lower-cased, so letter case in the stored set
                // name does not matter for these branches.
                if (SelectedBackupSet.Trim().ToLower() == (Constants.SYSTEM_BKPSET + "[Local]").Trim().ToLower())
                {
                    strLocalBackUpPath = string.Empty;
                    this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "EMBLOCALBACKUPPATH", ref strLocalBackUpPath);
                    // The message is built from the per-user path first. If that path is empty, it
                    // is rebuilt from the shared profile value. The drive letter is shown as
                    // "X:\".
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    // An empty per-user path would leave the message reading ":\", so it is
                    // rebuilt from the LocalPortableDrive key of the shared profile.
                    if (string.IsNullOrEmpty(strLocalBackUpPath))
                    {
                        strLocalBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref strLocalBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower() == (Constants.SYSTEM_BKPSET + "[Express]").Trim().ToLower())
                {
                    strExpressBackUpPath = string.Empty;
                    this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "EMBEXPRESSBACKUPPATH", ref strExpressBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    // Express sets fall back to the PortableDrive key instead of
                    // LocalPortableDrive.
                    if (string.IsNullOrEmpty(strExpressBackUpPath))
                    {
                        strPortable = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strPortable);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strPortable));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower() == "IDDiskImageBkset[Local]".Trim().ToLower() || SelectedBackupSet.Trim().ToLower() == "IDSystemImageBkset[Local]".Trim().ToLower())
                {
                    // Image sets read their path from the shared profile first, not from the
                    // per-user one.
                    strLocalBackUpPath = string.Empty;
                    this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DISKIMGLOCALBACKUPPATH", ref strLocalBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    if (string.IsNullOrEmpty(strLocalBackUpPath))
                    {
                        strLocalBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref strLocalBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower() == "IDDiskImageBkset[Express]".Trim().ToLower() || SelectedBackupSet.Trim().ToLower() == "IDSystemImageBkset[Express]".Trim().ToLower())
                {
                    strExpressBackUpPath = string.Empty;
                    this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DISKIMGEXPRESSBACKUPPATH", ref strExpressBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    if (string.IsNullOrEmpty(strExpressBackUpPath))
                    {
                        strPortable = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strPortable);
                        //chage to portable drive
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strPortable));
                    }
                }
                else if (SelectedBackupSet.ToLower().Contains("IDORACLEBkset".ToLower()) && (SelectedBackupSet.Trim().ToLower().Contains("[Express]".ToLower())))
                {
                    // Oracle branches match by substring on both the set kind and the suffix, so
                    // any Oracle set with "[Express]" anywhere in its name lands here.
                    strExpressBackUpPath = string.Empty;
                    // Oracle and SharePoint drives are read from the local path with the ini name
                    // carrying its own folder.
                    this.ObjUtil.ReadUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + IBWINIDRIVEINI, ELMERAIDRIVE, "ORACLE_EXPRESSDRIVE", ref strExpressBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));

                    if (String.IsNullOrEmpty(strExpressBackUpPath))
                    {
                        strPortable = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strPortable);
                        //chage to portable drive
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strPortable));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower().Contains("IDORACLEBkset".ToLower()) && (SelectedBackupSet.Trim().ToLower().Contains("[Local]".ToLower())))
                {
                    strLocalBackUpPath = string.Empty;
                    this.ObjUtil.ReadUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + IBWINIDRIVEINI, ELMERAIDRIVE, "ORACLE_LOCALDRIVE", ref strLocalBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    //change to portable drive
                    if (string.IsNullOrEmpty(strLocalBackUpPath))
                    {
                        strLocalBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref strLocalBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower() == (Constants.SHP_BKPSET + "[Local]").Trim().ToLower())
                {
                    strLocalBackUpPath = string.Empty;
                    this.ObjUtil.ReadUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + IBWINIDRIVEINI, ELMERAIDRIVE, "SHAREPOINT_LOCALDRIVE", ref strLocalBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    //change to portable drive
                    if (string.IsNullOrEmpty(strLocalBackUpPath))
                    {
                        strLocalBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LocalPortableDrive", ref strLocalBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower() == (Constants.SHP_BKPSET + "[Express]").Trim().ToLower())
                {
                    strExpressBackUpPath = string.Empty;
                    this.ObjUtil.ReadUserProfile(Util.GetLocalPath(), "\\" + IBCOMMON + "\\" + IBWINIDRIVEINI, ELMERAIDRIVE, "SHAREPOINT_EXPRESSDRIVE", ref strExpressBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    //change to portable drive
                    if (string.IsNullOrEmpty(strExpressBackUpPath))
                    {
                        strExpressBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref strExpressBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower().Contains((Constants.EXCH_BKPSET ?? "").Trim().ToLower()))
                {
                    // Exchange sets choose the Express or local key by the name's ending and have
                    // no fallback read, so an empty key leaves the message with ":\".
                    strExpressBackUpPath = string.Empty;
                    if (SelectedBackupSet.Trim().ToLower().EndsWith("[express]"))
                    {
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "APIEXCHANGE_EXPRESSDRIVE", ref strExpressBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    }
                    else
                    {
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "APIEXCHANGE_LOCALDRIVE", ref strExpressBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    }
                }

                else if (SelectedBackupSet.Trim().ToLower().Contains((Constants.EXCH_BRICK_BKPSET ?? "").Trim().ToLower()))
                {
                    strExpressBackUpPath = string.Empty;
                    if (SelectedBackupSet.Trim().ToLower().EndsWith("[express]"))
                    {
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "EXCHBRICK_EXPRESSDRIVE", ref strExpressBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    }
                    else
                    {
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "EXCHBRICK_LOCALDRIVE", ref strExpressBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower() == "IDHyperVBkset[Local]".Trim().ToLower())
                {
                    // Hyper-V, VMware, SQL Server and system-state branches read the same key name
                    // from the per-user server profile first and from the shared profile as
                    // fallback.
                    strLocalBackUpPath = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "HYPERV_LOCALDRIVE", ref strLocalBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    if (string.IsNullOrEmpty(strLocalBackUpPath))
                    {
                        strLocalBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "HYPERV_LOCALDRIVE", ref strLocalBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower() == "IDHyperVBkset[Express]".Trim().ToLower())
                {
                    strExpressBackUpPath = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "HYPERV_EXPRESSDRIVE", ref strExpressBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    if (string.IsNullOrEmpty(strExpressBackUpPath))
                    {
                        strExpressBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "HYPERV_EXPRESSDRIVE", ref strExpressBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    }
                }
                //VMWAREBACKUPCHANGES
                else if (SelectedBackupSet.Trim().ToLower().Contains("IDVMwareBkset".Trim().ToLower()) && SelectedBackupSet.Trim().ToLower().Contains("[Express]".Trim().ToLower()))
                {
                    strExpressBackUpPath = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "VMWARE_EXPRESSDRIVE", ref strExpressBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));

                    if (string.IsNullOrEmpty(strExpressBackUpPath))
                    {
                        strExpressBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "VMWARE_EXPRESSDRIVE", ref strExpressBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower().Contains("IDVMwareBkset".Trim().ToLower()) && SelectedBackupSet.Trim().ToLower().Contains("[Local]".Trim().ToLower()))
                {
                    strLocalBackUpPath = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "VMWARE_LOCALDRIVE", ref strLocalBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    if (string.IsNullOrEmpty(strLocalBackUpPath))
                    {
                        strLocalBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "VMWARE_LOCALDRIVE", ref strLocalBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    }
                }
                //sqlserverchanges
                else if (SelectedBackupSet.Trim().ToLower().Contains("IDSQLServerBkset".Trim().ToLower()) && SelectedBackupSet.Trim().ToLower().Contains("[Express]".Trim().ToLower()))
                {
                    strExpressBackUpPath = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SQL_EXPRESSDRIVE", ref strExpressBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    if (string.IsNullOrEmpty(strExpressBackUpPath))
                    {
                        strExpressBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQL_EXPRESSDRIVE", ref strExpressBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower().Contains("IDSQLServerBkset".Trim().ToLower()) && SelectedBackupSet.Trim().ToLower().Contains("[Local]".Trim().ToLower()))
                {
                    strLocalBackUpPath = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SQL_LOCALDRIVE", ref strLocalBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    if (string.IsNullOrEmpty(strLocalBackUpPath))
                    {
                        strLocalBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SQL_LOCALDRIVE", ref strLocalBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower().Contains("IDSystemStateBkset".Trim().ToLower()) && SelectedBackupSet.Trim().ToLower().Contains("[Express]".Trim().ToLower()))
                {
                    strExpressBackUpPath = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SYSTEMSTATE_EXPRESSDRIVE", ref strExpressBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    if (string.IsNullOrEmpty(strExpressBackUpPath))
                    {
                        strExpressBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SYSTEMSTATE_EXPRESSDRIVE", ref strExpressBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strExpressBackUpPath));
                    }
                }
                else if (SelectedBackupSet.Trim().ToLower().Contains("IDSystemStateBkset".Trim().ToLower()) && SelectedBackupSet.Trim().ToLower().Contains("[Local]".Trim().ToLower()))
                {
                    strLocalBackUpPath = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SYSTEMSTATE_LOCALDRIVE", ref strLocalBackUpPath);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    if (string.IsNullOrEmpty(strLocalBackUpPath))
                    {
                        strLocalBackUpPath = string.Empty;
                        this.ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SYSTEMSTATE_LOCALDRIVE", ref strLocalBackUpPath);
                        viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strLocalBackUpPath));
                    }
                }
                else
                {
                    // Any other set uses the drive key chosen at the top: LocalPortableDrive for
                    // "LocalBackupSet_" names, PortableDrive otherwise.
                    string strPortable1 = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, LocalPortable, ref strPortable1);
                    viewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", strPortable1));
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_TrayTrace(" CheckDriveConnectionStatusForSchBackup  " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the rewritten message only when the error-report phrase was found; otherwise it
        /// returns an empty string, and every caller keeps its current text when the result is
        /// empty. The cancellation test runs on the original text and marks the shared
        /// desktopViewModel, not this instance.
        /// </summary>
        public string CheckAndSetErrorMessage(string errorMessage)
        {
            try
            {
                ObjUtil.Write_TrayTrace("CheckAndSetErrorMessage()");
                string hyperlinkText = "send the error report";
                string tempErrorMessage = string.Empty;
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    // Example: "please send the error report now" becomes "please   now" with
                    // three spaces, and LinkVisibility is turned on.
                    if (errorMessage.Contains(hyperlinkText))
                    {
                        this.ReplaceTextWithHyperLink(errorMessage, hyperlinkText, ref tempErrorMessage);
                    }

                    // Cancellation is detected from English words in the message text.
                    if (errorMessage.Contains("account") && errorMessage.Contains("cancelled"))
                    {
                        TrayViewModelService.Instance.desktopViewModel.CancelledAccount = true;
                    }
                }
                return tempErrorMessage;
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in CheckAndSetErrorMessage " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Shows the clickable error-report link; the setter raises the change event on every
        /// assignment, even an unchanged one.
        /// </summary>
        public bool LinkVisibility
        {
            get
            {
                return this.linkvis;
            }

            set
            {
                if (linkvis != value)
                {
                    linkvis = value;
                }
                this.RaisePropertyChanged(nameof(LinkVisibility));
            }
        }

        /// <summary>
        /// Replace swaps every occurrence of the phrase, and LinkVisibility is turned on for this
        /// instance before the text is rewritten.
        /// </summary>
        private void ReplaceTextWithHyperLink(string errorMessage, string hyperlinkText, ref string finalErrorMessage)
        {
            try
            {
                try
                {
                    this.ObjUtil.Write_TrayTrace("ReplaceTextWithHyperLink()");
                    this.LinkVisibility = true;
                    // The link phrase is replaced with a space. The clickable link is shown
                    // separately through LinkVisibility.
                    finalErrorMessage = errorMessage.Replace(hyperlinkText, " ");
                }
                catch (Exception ex)
                {
                    this.ObjUtil.Write_TrayTrace("Error in ReplaceTextWithHyperLink " + ex.Message);
                }
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in ReplaceTextWithHyperLink " + ex.Message);
            }
        }

        /// <summary>
        /// Opens or focuses the error-report window through OpenSendErrorReportCommand.
        /// </summary>
        public RelayCommand OpenSendErrorReport
        {
            get
            {
                if (openSendErrorReport == null)
                {
                    openSendErrorReport = new RelayCommand(OpenSendErrorReportCommand);
                }

                return openSendErrorReport;

            }
            set
            {
                this.openSendErrorReport = value;
            }
        }

        private void OpenSendErrorReportCommand(object obj)
        {
            // The window must be created on the UI thread. FindWindow returns 0 when no window
            // with that title exists; otherwise the existing one is brought to the front rather
            // than opening a second.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The window is looked up by its title only.
                int hWnd = FindWindow(null, "SendErrorReport");
                if (hWnd == 0)
                {

                    // Show is modeless, so the dispatched action returns at once.
                    new SendErrorReport { WindowStartupLocation = WindowStartupLocation.CenterScreen }.Show();
                }
                else
                {
                    SetForegroundWindow(hWnd);
                }
            });
        }

        /// <summary>
        /// Decides whether a missed-backup or service-flagged alert is due and, if so, writes its
        /// text to ErrorMessage. Stored stamps are 14-digit strings: year, month, day, hour,
        /// minute, second. The pop-up time, failure date and last success are compared with the
        /// current time, and when an alert fires Popup_Time is rewritten with now, restarting the
        /// NoofDays throttle. A parse error ends the method in the catch without a message.
        /// </summary>
        private void GetTimeDiffNotification(string strErrUserName, DesktopNotifyViewModel viewModel)
        {
            try
            {
                long l_nTotCntVal = 0;
                long l_nTotSyncCnt = 0;
                long l_nTotErrCnt = 0;
                long l_nTotBkdCnt = 0;
                string strNextTransferTime = string.Empty;
                bool bShowDesktopNotification = true;

                int NoOfDays_Notify = 0;
                string sTmplastsucctime = String.Empty;
                string sTmpPopDate = string.Empty;
                string sTmpuserpopupdate = string.Empty;
                DateTime l_tmppopdate;
                DateTime l_tmpBkdt;
                DateTime l_tmpCurdt;
                TimeSpan l_lastpopuptime;
                TimeSpan l_lastbackuptime;
                TimeSpan l_finalbktime;
                string sTempPop = "";
                string sErrFlag = "";
                string sMsg = string.Empty;
                string sFailedTime = String.Empty;
                string l_strErrUser = string.Empty;
                string aLine = string.Empty;
                string sErrMsg1 = string.Empty;
                string sNotifyMsg = string.Empty;
                string sBackupSetName = "";
                string opType = string.Empty;
                string sOpType = string.Empty;
                ObjUtil.Write_TrayTrace("strErrUserName1 = " + strErrUserName);
                // The logged-in name is kept separately: Popup_Time and the notify message are
                // written and read under it even when another name was passed in.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref l_strErrUser);
                if (string.IsNullOrEmpty(strErrUserName))
                {
                    strErrUserName = l_strErrUser;
                }
                ObjUtil.Write_TrayTrace("strErrUserName2 = " + strErrUserName);
                // Throttle interval in days, clamped to 1..30 by ReadNoofDaysforNotification.
                NoOfDays_Notify = ReadNoofDaysforNotification(strErrUserName);
                // An empty schedule lowers the missed-backup threshold from 7 days to 2.
                bool bIsEmpty = CheckforEmptySchJob(strErrUserName);


                // Notify_Err "1" is the request for an alert that opens the path below.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "Notify_Err", ref sTempPop);
                ObjUtil.Write_TrayTrace("Notify_Err = " + sTempPop);
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "Popup_Time", ref sTmpPopDate);
                if (string.IsNullOrEmpty(sTmplastsucctime))
                {
                    // Last successful backup stamp, also the fallback reference when no pop-up
                    // time exists.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "LastSuccBkp_Noti", ref sTmplastsucctime);
                }
                // An 8-digit value holds only the date. Appending six zeros turns it into midnight
                // of that day, so the 14-character parse below can read it.
                if (sTmplastsucctime.Length == 8)
                {
                    sTmplastsucctime += "000000";
                }
                // If no pop-up has been shown yet, the last successful backup time is used as the
                // reference point instead.
                if (string.IsNullOrEmpty(sTmpPopDate))
                {
                    sTmpPopDate = sTmplastsucctime;
                }
                else
                {
                    if (sTmpPopDate.Length == 8)
                        sTmpPopDate += "000000";
                }

                if (!string.IsNullOrEmpty(sTmpPopDate))
                {
                    // The stored stamp is read as fixed-width digits: 4 for year, then 2 each for
                    // month, day, hour, minute and second. A string shorter than 14 characters
                    // makes Substring throw, which is why date-only values are padded first.
                    l_tmpBkdt = new System.DateTime(Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(0, 4))), Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(4, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(6, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(8, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(10, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(12, 2))));
                    // Example: with a schedule present and a reference 8.2 days old, the cast
                    // gives 8, which reaches 7, so bNoSchBackup becomes true.
                    l_lastbackuptime = System.DateTime.Now.Subtract(l_tmpBkdt);
                    // When no usable schedule exists, the missed-backup alert starts after 2 whole
                    // days. Otherwise it starts after 7. The cast truncates, so 6.9 days counts as
                    // 6.
                    if (bIsEmpty)
                    {
                        if ((int)l_lastbackuptime.TotalDays >= 2)
                        {
                            bNoSchBackup = true;
                        }
                    }
                    else
                    {
                        if ((int)l_lastbackuptime.TotalDays >= 7)
                        {
                            bNoSchBackup = true;
                        }
                    }
                }
                ObjUtil.Write_TrayTrace("sTmpPopDate block ended");
                // The alert path is entered when the service flagged an error (Notify_Err "1") or
                // when the missed-backup threshold above was reached.
                if (Util.StripNull(sTempPop, false).Trim() == "1" || bNoSchBackup == true)
                {

                    string strSchAlert = string.Empty;
                    // SchAlert is a per-user switch checked only once an alert is due.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "SchAlert", ref strSchAlert);
                    // SchAlert "0" means the user turned these alerts off. The pending flag and
                    // message are cleared so they do not come back on the next check.
                    if (strSchAlert == "0")
                    {
                        // Both per-user keys are written under the name passed in, so the next
                        // check starts clean for that user.
                        ObjUtil.WriteUserServerProfile("Notify_Err", "0", strErrUserName);
                        ObjUtil.WriteUserServerProfile("Notifymsg", "", strErrUserName);
                        viewModel.ErrorMessage = string.Empty;
                        return;
                    }

                    // DateFailed and Popup_Time are read again here; the pop-up fallback is now
                    // the failure date rather than the last success.
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DateFailed", ref sTmpuserpopupdate);
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strErrUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "Popup_Time", ref sTmpPopDate);

                    // If no failure date is stored but a missed backup was detected, the last
                    // success time is used as the failure date.
                    if (string.IsNullOrEmpty(sTmpuserpopupdate) && bNoSchBackup == true)
                    {
                        sTmpuserpopupdate = sTmplastsucctime;
                    }
                    if (string.IsNullOrEmpty(sTmpPopDate))
                        sTmpPopDate = sTmpuserpopupdate;
                    if (sTmpuserpopupdate.Length == 8)
                        sTmpuserpopupdate += "000000";
                    if (sTmpPopDate.Length == 8)
                        sTmpPopDate += "000000";

                    // Both stamps are parsed only when the failure date has the full 14
                    // characters. Anything else skips the message entirely.
                    if (!string.IsNullOrEmpty(sTmpuserpopupdate) && sTmpuserpopupdate.Length == 14)
                    {
                        DateTime l_tmpuserpopupdate = new System.DateTime(Int32.Parse(Util.ConvertToType("Int32", sTmpuserpopupdate.Substring(0, 4))), Int32.Parse(Util.ConvertToType("Int32", sTmpuserpopupdate.Substring(4, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpuserpopupdate.Substring(6, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpuserpopupdate.Substring(8, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpuserpopupdate.Substring(10, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpuserpopupdate.Substring(12, 2))));

                        l_tmppopdate = new System.DateTime(Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(0, 4))), Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(4, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(6, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(8, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(10, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmpPopDate.Substring(12, 2))));

                        // Hours since the last pop-up feed the throttle test. The span between
                        // failure and last pop-up is the day count unless a last-success stamp
                        // replaces it below.
                        l_lastbackuptime = System.DateTime.Now.Subtract(l_tmppopdate);
                        l_finalbktime = l_tmppopdate.Subtract(l_tmpuserpopupdate);

                        // The throttle interval is in hours. For example, NoOfDays 3 gives 72, so
                        // another pop-up is allowed only 72 or more whole hours after the last
                        // one.
                        int NoOfHour = (Int32.Parse(Util.ConvertToType("Int32", NoOfDays_Notify.ToString())) * 24);
                        // Example: NoofDays 2 gives 48; a last pop-up 50 hours ago passes and one
                        // 47 hours ago does not, unless the missed-backup flag is set, which
                        // bypasses the throttle.
                        if (((int)l_lastbackuptime.TotalHours >= NoOfHour) || (bNoSchBackup == true))
                        {
                            if (!string.IsNullOrEmpty(sTmplastsucctime))
                            {
                                if (sTmplastsucctime.Length == 8)
                                    sTmplastsucctime += "000000";
                                // Days are then counted from the last success to now.
                                l_tmpBkdt = new System.DateTime(Int32.Parse(Util.ConvertToType("Int32", sTmplastsucctime.Substring(0, 4))), Int32.Parse(Util.ConvertToType("Int32", sTmplastsucctime.Substring(4, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmplastsucctime.Substring(6, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmplastsucctime.Substring(8, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmplastsucctime.Substring(10, 2))), Int32.Parse(Util.ConvertToType("Int32", sTmplastsucctime.Substring(12, 2))));
                                l_finalbktime = System.DateTime.Now.Subtract(l_tmpBkdt);
                            }
                            // This gives whole days since the last success (or between the failure
                            // and the last pop-up), truncated. For example, 6.9 days becomes 6.
                            nDiffDays = Math.Round(Math.Truncate(l_finalbktime.TotalDays), 0);

                            // Zero days leaves without a message and without moving Popup_Time, so
                            // the next check can still fire.
                            if (nDiffDays <= 0)
                            {
                                return;
                            }
                            System.DateTime c1 = System.DateTime.Now;
                            // The new stamp uses the same 14-digit layout that the parsing above
                            // expects.
                            sMsg = String.Format("{0:D4}{1:D2}{2:D2}{3:D2}{4:D2}{5:D2}", c1.Year, c1.Month, c1.Day, c1.Hour, c1.Minute, c1.Second);

                            // Recording the current time as Popup_Time restarts the throttle
                            // window checked above.
                            ObjUtil.WriteUserServerProfile("Popup_Time", sMsg, l_strErrUser);

                            string sCancelLogin = string.Empty;
                            // The account state is read for the logged-in user; "C" and "E"
                            // produce account messages without reading the counts or the notify
                            // code.
                            ObjUtil.CheckForCancelAccount(l_strErrUser, "", ref sCancelLogin);
                            // The account states "C" and "E" take priority over any stored notify
                            // message.
                            if (sCancelLogin == "C")
                            {
                                sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_ACCOUNT_CANC");
                            }
                            else if (sCancelLogin == "E")
                            {
                                sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_ACCOUNT_EXP");
                            }
                            else
                            {
                                // This also refreshes the scheduler data and the next-run text
                                // used to tell "no scheduled jobs" apart.
                                SetNotificationVariableCounts(false, out l_nTotCntVal, out l_nTotSyncCnt, out l_nTotErrCnt, out l_nTotBkdCnt, out strNextTransferTime, out bShowDesktopNotification);

                                // Compared lower-cased, so the English phrase matches in any
                                // letter case.
                                if (strNextTransferTime.ToLowerInvariant().Contains("no scheduled jobs"))
                                {
                                    bNoSchJob = true;
                                }

                                // Notifymsg holds a code, compared below in upper case, that picks
                                // the message text.
                                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + l_strErrUser + "\\", IBWINSERVERINI, ELMERAIDRIVE, "Notifymsg", ref sNotifyMsg);
                                ObjUtil.Write_TrayTrace("sNotifymsg = " + sNotifyMsg);
                                TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST = string.Empty;
                                if (!bNoSchJob)
                                {
                                    TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST");

                                }
                                else
                                {
                                    TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST_NO_SCH_JOB");

                                }

                                if (sNotifyMsg != "")
                                {
                                    if (sNotifyMsg.ToUpper() == "MISSEDBACKUP")
                                    {
                                        // Missed-backup style alerts set is7daysalert. It is
                                        // passed on later, and SetVisibilityForGrids hides the
                                        // "don't show" check box when it is set.
                                        is7daysalert = true;
                                        // Example: with nDiffDays 5 the text is the prefix, then
                                        // "5", a space and the days suffix.
                                        sErrMsg1 = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + nDiffDays.ToString() + " " + LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST_DAYS");

                                    }
                                    else if (sNotifyMsg.ToUpper() == "NOSCHEDULEJOB")
                                    {
                                        sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_YOU_HAV_NOT_SCHD_ANY_JOBS");
                                    }
                                    else if (sNotifyMsg.ToUpper().IndexOf("NOBACUPSETDATA_") > -1)
                                    {
                                        is7daysalert = true;
                                        // The backup set name is whatever follows the prefix in
                                        // the stored message.
                                        sBackupSetName = sNotifyMsg.Substring("NOBACUPSETDATA_".Length);
                                        // These prefixed codes also get the missed-days text,
                                        // ending with the no-items suffix.
                                        sErrMsg1 = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + nDiffDays.ToString() + " " + LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST_DAYS_NO_ITEMS");
                                    }
                                    else if (sNotifyMsg.ToUpper() == "LOGINFAILED_CANCEL")
                                    {
                                        sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_ACC_CANC");
                                    }
                                    else if (sNotifyMsg.ToUpper() == "LOGINFAILED_MAINTENANCE")
                                    {
                                        sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_ACC_MNTC");
                                    }
                                    else if (sNotifyMsg.ToUpper() == "LOGINFAILED_BLOCKED")
                                    {
                                        is7daysalert = true;
                                        sErrMsg1 = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + nDiffDays.ToString() + " " + LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST_ACC_BLOCKED");
                                    }
                                    else if (sNotifyMsg.ToUpper() == "LOGINFAILED_PWD_RESET")
                                    {
                                        is7daysalert = true;
                                        sErrMsg1 = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DAYS"), nDiffDays.ToString()) + ". " + LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON") + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET") + System.Environment.NewLine + System.Environment.NewLine + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET_NOTE");
                                    }
                                    else if (sNotifyMsg.ToUpper() == "LOGINFAILED_EXPIRE")
                                    {
                                        sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_ACC_EXP");
                                    }
                                    else if (sNotifyMsg.ToUpper() == "LOCALPERMISSIONDENIED")
                                    {
                                        string sPortableDrive = string.Empty;
                                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref sPortableDrive);
                                        // The path is the drive letter, ":\", the StrPortablePath
                                        // resource and a closing backslash and quote.
                                        sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_PERM") + sPortableDrive + ":\\" + ResourceDictionary.Resources.GetResource("StrPortablePath") + "\\'.";
                                    }
                                    else if (sNotifyMsg.ToUpper() == "DRIVENOTCONNECTED")
                                    {
                                        string sBkpSetEmpty = string.Empty;
                                        if (sBackupSetName == "IDMachineBkset[Local]")
                                        {
                                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + l_strErrUser + "\\", IBWINSERVERINI, ELMERAIDRIVE, "EMBLOCALBACKUPPATH", ref sBkpSetEmpty);
                                            sErrMsg1 = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", sBkpSetEmpty));
                                        }
                                        else if (sBackupSetName == "IDDiskImageBkset[Local]" || sBackupSetName == "IDSystemImageBkset[Local]")
                                        {
                                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "DISKIMGLOCALBACKUPPATH", ref sBkpSetEmpty);
                                            DriveInfo diLocaldrivePath = new DriveInfo(sBkpSetEmpty);
                                            sErrMsg1 = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", sBkpSetEmpty));
                                        }
                                        else
                                        {
                                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref sBkpSetEmpty);
                                            sErrMsg1 = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DRIVE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), string.Format("{0}:\\", sBkpSetEmpty));
                                        }
                                    }
                                    else if (sNotifyMsg.ToUpper() == "DEVICENOTCONNECTED")
                                    {
                                        string sPortableDrive_sPortableNameType = string.Empty;
                                        ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableNameAndType", ref sPortableDrive_sPortableNameType);
                                        // PortableNameAndType holds fields separated by a
                                        // backspace character. The device name is the first field,
                                        // and it is used only when at least two fields are
                                        // present.
                                        string[] test = sPortableDrive_sPortableNameType.Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries);
                                        string strDName = string.Empty;
                                        if (test.Length > 1)
                                        {
                                            strDName = test[0];
                                        }
                                        // When fewer than two fields are present, the device name
                                        // in the message is empty.
                                        sErrMsg1 = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DEVICE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), strDName);
                                    }
                                    else if (sNotifyMsg.ToUpper() == "MOBILEONLY")
                                    {
                                        sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + LocalizationUtility.GetLocalizedMessage("MSG_ACCT_MOBILE_ONLY") + ".";
                                    }
                                    else if (sNotifyMsg.ToUpper() == "SERVICENOTRUNNING")
                                    {
                                        is7daysalert = true;
                                        // Service-stopped alerts combine the missed-days count
                                        // with the product name in the stopped-service text.
                                        sErrMsg1 = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DAYS"), nDiffDays.ToString()) + "\n\n" + LocalizationUtility.GetLocalizedMessage("MSG_DESCRIPTION") + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SERVICE_STOPPED"), Util.ProductName) + ".";
                                    }
                                    else if (sNotifyMsg.ToUpper() == "LOGINFAILED")
                                    {
                                        string sOpTypeFailure = string.Empty;
                                        ObjUtil.Read_File_ASCII(AppPath + "\\" + IBCOMMON + "\\", "ibwincurjobname_" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + ".txt", ref sOpTypeFailure);

                                        // The op type from the current job-name file is
                                        // lower-cased into the failure message; an empty file
                                        // leaves that slot empty.
                                        sErrMsg1 = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR"), sOpTypeFailure.ToLowerInvariant()) + LocalizationUtility.GetLocalizedMessage("MSG_SCH_LOGIN_FAILED_GENERIC_MSG");
                                    }
                                    else if (sNotifyMsg.ToUpper() == "EVS_ERR_DEVICEID_NOT_FOUND")
                                    {
                                        string sOpTypeFailure = string.Empty;
                                        ObjUtil.Read_File_ASCII(AppPath + "\\" + IBCOMMON + "\\", "ibwincurjobname_" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + ".txt", ref sOpTypeFailure);

                                        sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + "failed to get the device information";
                                    }
                                    else if (sNotifyMsg.ToUpper() == "EVS_ERR_DEVICEID_DELETED")
                                    {
                                        string sOpTypeFailure = string.Empty;
                                        ObjUtil.Read_File_ASCII(AppPath + "\\" + IBCOMMON + "\\", "ibwincurjobname_" + Util.StripSpecialChars(Util.GetCurrentProfilename()) + ".txt", ref sOpTypeFailure);

                                        // Dedup server users get a different device-deleted text
                                        // from other users.
                                        sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + (UtilDedup.Instance.IsDedupServerUser(l_strErrUser) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                                    }
                                    else if (sNotifyMsg.ToUpper() == "SHUTDOWN_INTERRUPTED_BKP")
                                    {
                                        sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + "machine has shut down unexpectedly.";
                                    }
                                    else if (sNotifyMsg.ToUpper() == "LOGOFF_INTERRUPTED_BKP")
                                    {
                                        sErrMsg1 = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + "machine has logged off unexpectedly.";
                                    }
                                    else if (sNotifyMsg.ToUpper() == "IDMACHINEBKSETERR")
                                    {
                                    }
                                }
                                else
                                {
                                    // An empty notify message still produces the generic
                                    // missed-days text.
                                    is7daysalert = true;
                                    sErrMsg1 = TEMP_MSG_SCHBKP_NOT_TAKEN_FOR_PAST + nDiffDays.ToString() + " " + LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_NOT_TAKEN_FOR_PAST_DAYS_FOR_ASSIST");
                                }
                            }
                        }
                    }
                    Is7daysalert = is7daysalert;
                    // An empty result leaves ErrorMessage as it was;
                    // SetErrorMessageIfOperationFailed clears it before this method runs.
                    if (!string.IsNullOrEmpty(sErrMsg1))
                    {
                        viewModel.ErrorMessage = sErrMsg1;
                    }

                    // If the message contains the error-report phrase, the phrase is cut out and
                    // the link is shown instead.
                    string temperrmsg = CheckAndSetErrorMessage(viewModel.ErrorMessage);
                    if (!string.IsNullOrEmpty(temperrmsg))
                    {
                        viewModel.ErrorMessage = temperrmsg;
                    }
                }
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in GetTimeDiffNotification : " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the per-user NoofDays value used as the pop-up throttle in days. Example: "45"
        /// becomes 30 and "0" becomes 2.
        /// </summary>
        private int ReadNoofDaysforNotification(string strUserName)
        {
            string strNoOfDays = "0";
            try
            {
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\" + strUserName + "\\", IBWINSERVERINI, ELMERAIDRIVE, "NoofDays", ref strNoOfDays);
                if (strNoOfDays.Trim() == "")
                {
                    strNoOfDays = "2";
                }
                // Clamps the day count to 1..30. Empty or below 1 becomes 2, above 30 becomes 30,
                // and unparsable input returns 7 from the catch.
                if (Int32.Parse(IDComponent.Utility.Util.ConvertToType("Int32", strNoOfDays)) > 30)
                {
                    strNoOfDays = "30";
                }
                else if (Int32.Parse(Util.ConvertToType("Int32", strNoOfDays)) < 1)
                {
                    strNoOfDays = "2";
                }

                return Int32.Parse(Util.ConvertToType("Int32", strNoOfDays));
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.ReadNoofDaysforNotification: " + ex.Message);
                return 7;
            }
        }

        /// <summary>
        /// Reports whether the schedule file has no usable job for the given user: a set name, a
        /// matching user name and a scheduled day are all needed. An empty file or an absent file
        /// count as empty.
        /// </summary>
        private bool CheckforEmptySchJob(string sUserName)
        {
            bool bIsScheduledEmpty = false;
            string strAllData = string.Empty;
            try
            {
                // The file sits in the common folder; its absence also updates the scheduler
                // helper below.
                if (File.Exists(AppPath + IBCOMMON + "\\" + SCHDATAFILE))
                {
                    ObjUtil.Read_File(AppPath + IBCOMMON + "\\", SCHDATAFILE, ref strAllData);
                    if (!string.IsNullOrEmpty(strAllData))
                    {
                        // Each non-empty line overwrites the flag, so the result reflects only the
                        // last non-empty schedule line read.
                        string[] arrayDatas = strAllData.Split(new Char[] { '\n' });
                        if (arrayDatas.Length > 0)
                        {
                            for (int pIndex = 0; pIndex < arrayDatas.Length; pIndex++)
                            {
                                if (arrayDatas[pIndex] != "")
                                {
                                    GlobalType.Scheduledval Schedule_Data = new GlobalType.Scheduledval();
                                    ObjUtil.LoadToSchedulerStruct(arrayDatas[pIndex], ref Schedule_Data);
                                    // Example: a first line that matches the user followed by a
                                    // line for another user ends with true, because the last
                                    // non-empty line decides. The user name must match exactly,
                                    // including case.
                                    if (!string.IsNullOrEmpty(Schedule_Data.BackupsetName) && !string.IsNullOrEmpty(Schedule_Data.username) && Schedule_Data.username == sUserName && !string.IsNullOrEmpty(Schedule_Data.ScheduledForDay))
                                    {
                                        bIsScheduledEmpty = false;
                                    }
                                    else
                                    {
                                        bIsScheduledEmpty = true;
                                    }
                                }
                            }
                        }

                    }
                    else// if scheduled job is empty
                    {
                        bIsScheduledEmpty = true;
                    }
                }
                else
                {
                    // A missing schedule file is recorded as ScheduleEmpty so the scheduler helper
                    // knows no job exists.
                    TrayViewModelService.Instance.SchedulerHelper.AddToIniParams("ScheduleEmpty", "1");
                    TrayViewModelService.Instance.SchedulerHelper.GetbEmptySch = true;
                    bIsScheduledEmpty = true;
                }
                return bIsScheduledEmpty;
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.CheckforEmptySchJob: " + ex.Message);
                // A read failure reports "not empty", which selects the 7-day threshold.
                return false;
            }

        }

        /// <summary>
        /// Reads the pending ErrMsg code from the shared profile, traces it and returns it
        /// unchanged; nothing is cleared here.
        /// </summary>
        private string GetErrorInfo()
        {
            string strErrString = "";
            bool showErrorNoticification = false;
            StringBuilder strErrorString = new StringBuilder();
            string errorMsg = string.Empty;
            string strErrUserName = string.Empty;
            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", ref strErrString);
            
            ObjUtil.Write_TrayTrace(" GetErrorInfo() - strErrString - value is :  " + strErrString);


            return strErrString;
        }



        /// <summary>
        /// Reads the last job's counters from the profile. Missing values count as 0. On any
        /// exception every output is reset and the notification is suppressed.
        /// </summary>
        public void SetNotificationVariableCounts(bool bUseCurrentLoginUser, out long nTotCnt, out long nTotSyncCnt, out long nTotErrCnt, out long nTotBkdCnt, out string strNextTransferTime, out bool bShownotification)
        {
            string Sfile = "";
            string sUserName = "";
            string tmpResstr = "";
            try
            {
                // Outputs are set at the top of the try so every path assigns them; the catch sets
                // them again.
                nTotCnt = 0;
                nTotSyncCnt = 0;
                nTotErrCnt = 0;
                nTotBkdCnt = 0;
                strNextTransferTime = "";
                bShownotification = true;
                tmpResstr = "";
                // Counters come from the shared profile, not the per-user one: CONSIDERCNT,
                // SYNCCNT, ERRORCNT and BACKEDUPCNT.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CONSIDERCNT", ref tmpResstr);
                if (tmpResstr != "")
                {
                    // A value that Int64.Parse cannot read throws and resets all outputs in the
                    // catch, which also suppresses the notification.
                    nTotCnt = Int64.Parse(Util.ConvertToType("Int64", tmpResstr));
                }
                else
                {
                    nTotCnt = 0;
                }

                tmpResstr = "";
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "SYNCCNT", ref tmpResstr);
                if (tmpResstr != "")
                {
                    nTotSyncCnt = Int64.Parse(Util.ConvertToType("Int64", tmpResstr));
                }
                else
                {
                    nTotSyncCnt = 0;
                }

                tmpResstr = "";
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ERRORCNT", ref tmpResstr);
                if (tmpResstr == "")
                    nTotErrCnt = 0;
                if (tmpResstr != "")
                {
                    nTotErrCnt = Int64.Parse(Util.ConvertToType("Int64", tmpResstr));
                }

                tmpResstr = "";
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "BACKEDUPCNT", ref tmpResstr);
                if (tmpResstr != "")
                {
                    nTotBkdCnt = Int64.Parse(Util.ConvertToType("Int64", tmpResstr));
                }
                else
                {
                    nTotBkdCnt = 0;
                }

                // With no files considered and no stored error, there is nothing to report, so the
                // pop-up is suppressed.
                if (nTotCnt == 0)
                {
                    // Example: CONSIDERCNT "0" with ErrMsg set keeps the notification; with ErrMsg
                    // empty it is suppressed.
                    string checkErrMsg = string.Empty;
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", ref checkErrMsg);
                    if (string.IsNullOrEmpty(checkErrMsg))
                    {
                        bShownotification = false;
                    }
                }

                // With bUseCurrentLoginUser true the CURRBACC read is skipped and the logged-in
                // name is used.
                if (!bUseCurrentLoginUser)
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "CURRBACC", ref sUserName);

                // A stored "0" for the current backup account is treated like no value, and the
                // logged-in user is used instead.
                if (string.IsNullOrEmpty(sUserName) || sUserName.Trim() == "0")
                {
                    ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                }
                string strPwd = string.Empty;
                ObjUtil.Read_File(AppPath + IBCOMMON + "\\" + sUserName.Trim() + "\\", sUserName.Trim() + ".txt", ref strPwd);
                strPwd = Util.DecryptPwd(strPwd);

                //LOAD LATEST SCHEDULER INFO
                string sSchedulerDateTime = string.Empty;
                // Scheduler data is loaded for the chosen account before its times are formatted.
                TrayViewModelService.Instance.SchedulerHelper.GetImmediateSchedulerData(sUserName);

                //Displaying the Scheduled time and next scheduled time
                string nextSchedulerTIme = string.Empty;
                // SetSchedulerTime works on the shared desktopViewModel and returns the next-run
                // text through its out argument.
                TrayViewModelService.Instance.SchedulerHelper.SetSchedulerTime(sUserName, TrayViewModelService.Instance.desktopViewModel, out nextSchedulerTIme);
                strNextTransferTime = nextSchedulerTIme;
            }
            catch (Exception ex)
            {
                nTotCnt = 0;
                nTotSyncCnt = 0;
                nTotErrCnt = 0;
                nTotBkdCnt = 0;
                strNextTransferTime = "";
                bShownotification = false;
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.SetNotificationVariableCounts: " + ex.Message);
            }
        }
        /// <summary>
        /// Copies the logged-in name from the shared profile into LoggedInUser and UserProfile; a
        /// read failure is only traced.
        /// </summary>
        void SetUserName()
        {
            try
            {
                string sUserName = string.Empty;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                this.LoggedInUser = sUserName;
                UserProfile = sUserName;
                if (!string.IsNullOrEmpty(UserProfile))
                {
                    // The avatar letter is the upper-cased first character of the user name, set
                    // only for a non-empty name.
                    LoggedInUser1stLetter = UserProfile.Substring(0, 1).ToUpper();
                }
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.SetUserName: " + ex.Message);
            }

        }
        /// <summary>
        /// Subscribes to backup progress from the tray TCP client; it is called from the
        /// constructor.
        /// </summary>
        void TcpOperations()
        {
            TCPTrayClientOperations.Instance.BackupProgressResponseReceived += BackupProgressResponseReceived;
        }

        /// <summary>
        /// Fills the pop-up from the last job's counts and the pending ErrMsg code, then picks the
        /// error or status layout.
        /// </summary>
        public void ShowBackupNotificationScreen1(ref DesktopNotification frmNotify, string strUserName, long nTotCnt, long nTotSyncCnt, long nTotErrCnt, long nTotBkdCnt, string strNextTransferTime, string OpType, bool bQuotaExceededMessage)
        {
            try
            {
                // Everything below writes to the window's model; a DataContext of another type
                // throws and is caught at the bottom.
                var notifyViewModel = (DesktopNotifyViewModel)frmNotify.DataContext;
                // Counts are written first, so they are filled even when the method returns early
                // for a missing user.
                notifyViewModel.TotalFiles = nTotCnt.ToString();
                notifyViewModel.BackedFiles = nTotBkdCnt.ToString();
                notifyViewModel.AlreadyPresentFiles = nTotSyncCnt.ToString();
                notifyViewModel.FilesFailed = nTotErrCnt.ToString();
                ObjUtil.Write_TrayTrace("ShowBackupNotificationScreen1 called");
                // The old error text is cleared so only the code read below can set a new one.
                if (!string.IsNullOrEmpty(notifyViewModel.ErrorMessage))
                {
                    notifyViewModel.ErrorMessage = string.Empty;
                }
                // After a login change, a cancelled-account state left from the previous user is
                // dropped.
                if (IsLoginChanged && notifyViewModel.CancelledAccount)
                {
                    notifyViewModel.CancelledAccount = false;
                }
                // No user, or the placeholder "0", leaves only the counts filled.
                if (string.IsNullOrEmpty(strUserName) || strUserName == "0")
                {
                    return;
                }

                string strLastBkSubset = string.Empty;
                bool bIsLocalBackup = false;
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref strLastBkSubset);
                // Network sets and names ending in "[local]" count as local; local jobs skip the
                // quota message and use the local op-type label in credential errors.
                if (ObjUtil.GetBackupsetType(strLastBkSubset, strUserName.Trim()) == BackupSetType.NETWORK || strLastBkSubset.ToLowerInvariant().EndsWith("[local]"))
                {
                    bIsLocalBackup = true;
                }

                // With all counts zero, the job never transferred anything, so the first code
                // table applies. Otherwise the second table applies.
                bool bNoCounts = nTotCnt == 0 && nTotSyncCnt == 0 && nTotErrCnt == 0 && nTotBkdCnt == 0;
                bool bShowError = true;
                bool bCheckUpgrade = true;
                bool bShowUpgrade1 = false;
                bool bDefaultNotification = false;

                string strErrString = "";
                // ErrMsg is the pending error code; it is cleared at the end whatever branch ran.
                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", ref strErrString);
                if (bNoCounts)
                {
                    ObjUtil.Write_TrayTrace("ShowBackupNotificationScreen1 Received strErrString :" + strErrString);
                }

                if (strErrString == "")
                {
                    bDefaultNotification = true;
                }
                else
                {
                    // Codes are matched in upper case. A few branches compare strErrString
                    // instead, so those codes match only when stored in upper case.
                    string strErrCode = strErrString.ToUpper();
                    if (bNoCounts)
                    {
                        // ADVERROR: system-state and Oracle sets read their own error file from
                        // the common folder; read errors there are ignored and the message may
                        // stay empty.
                        if (strErrCode == "ADVERROR")
                        {
                            string strSelectedBkSet = string.Empty;
                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", ref strSelectedBkSet);
                            if (!string.IsNullOrEmpty(strSelectedBkSet))
                            {
                                try
                                {
                                    if (strSelectedBkSet.Trim().StartsWith("IDSystemstateBkset"))
                                    {
                                        string strErrFile = AppPath + IBCOMMON + "\\sysstatebkperr.txt";
                                        if (File.Exists(strErrFile))
                                        {
                                            notifyViewModel.ErrorMessage = File.ReadAllText(strErrFile);
                                        }
                                    }
                                    else if (strSelectedBkSet.Trim().StartsWith("IDORACLEBkset"))
                                    {
                                        string strErrFile = AppPath + IBCOMMON + "\\oraclebkperr.txt";
                                        if (File.Exists(strErrFile))
                                        {
                                            notifyViewModel.ErrorMessage = File.ReadAllText(strErrFile);
                                        }
                                    }
                                }
                                catch
                                {
                                }

                                string strUseVss = string.Empty;
                                // USEVSS is read with the backslash moved into the file name; an
                                // empty or other value skips the snapshot message.
                                ObjUtil.ReadUserProfile(AppPath + IBCOMMON, "\\" + IBWINIDRIVEINI, ELMERAIDRIVE, "USEVSS", ref strUseVss);
                                // With snapshots disabled (USEVSS "0"), machine and system-state
                                // sets cannot run. The last set is blanked with a space so this is
                                // not reported again.
                                if (!string.IsNullOrEmpty(strUseVss) && strUseVss == "0" && (strSelectedBkSet == "IDMachineBkset" || strSelectedBkSet == "IDSystemstateBkset" || strSelectedBkSet == "IDMachineBkset[Express]" || strSelectedBkSet == "IDMachineBkset[Local]" || strSelectedBkSet == "IDSystemstateBkset[Local]" || strSelectedBkSet == "IDSystemstateBkset[Express]"))
                                {
                                    string strBackupKind = strSelectedBkSet.StartsWith("IDMachineBkset", StringComparison.OrdinalIgnoreCase) ? "Entire machine backup" : "System state backup";
                                    notifyViewModel.ErrorMessage = "Unable to perform " + strBackupKind + " because 'Snapshots for backup' is disabled. ";
                                    // The single space written here no longer matches any of the
                                    // names tested above.
                                    ObjUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LastSchBkpset", " ");
                                }
                            }
                            else
                            {
                                // A blank last-set name means there was nothing to back up, which
                                // gets a fixed English message.
                                notifyViewModel.ErrorMessage = "Failed to continue the backup operation. Reason: There are no files to backup.";
                            }
                        }
                        else if (strErrCode == "NOBACUPSETDATA")
                        {
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_BKP_ERR_NO_FILES"), strLastBkSubset);
                        }
                        else if (strErrCode == "NORESTORESETDATA")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_RST_ERR_NO_FILES");
                        }
                        else if (strErrCode == "PVTKEYMISMATCH")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                        }
                        else if (strErrCode == "PVTKEYMISMATCH_RST")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_PVTENC_FAIL");
                        }
                        else if (strErrCode == "OPRCANCEL")
                        {
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_CANCEL"), strLastBkSubset);
                        }
                        else if (strErrCode == "OPRCANCEL_RST")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_OP_CANCEL");
                        }
                        else if (strErrCode == "UNAMEPSWMISMATCH")
                        {
                            // Local jobs name the local operation type in the credential message;
                            // online jobs name the normal one.
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_UIDPWD_MISMATCH"), LocalizationUtility.GetLocalizedMessage(bIsLocalBackup ? "MSG_LOG_OPTYPE_16" : "MSG_LOG_OPTYPE_1"));
                        }
                        else if (strErrCode == "UNAMEPSWMISMATCH_RST")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_UIDPWD_MISMATCH");
                        }
                        else if (strErrCode == "LOGINFAILED_CANCEL")
                        {
                            // OpType is inserted lower-cased into the localized text.
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_CANC"), OpType.ToLowerInvariant());
                            // For cancelled or expired accounts the upgrade check is skipped.
                            bCheckUpgrade = false;
                        }
                        else if (strErrCode == "LOGINFAILED_MAINTENANCE")
                        {
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_MNTC"), OpType.ToLowerInvariant());
                        }
                        else if (strErrCode == "LOGINFAILED_BLOCKED")
                        {
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_BLOCKED"), OpType.ToLowerInvariant());
                        }
                        else if (strErrCode == "LOGINFAILED_PWD_RESET")
                        {
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON") + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET") + System.Environment.NewLine + System.Environment.NewLine + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET_NOTE"), OpType.ToLowerInvariant());
                        }
                        else if (strErrCode == "LOGINFAILED_EXPIRE")
                        {
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_EXP"), OpType.ToLowerInvariant());
                            bCheckUpgrade = false;
                        }
                        else if (strErrCode == "LOGINFAILED")
                        {
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR"), OpType.ToLowerInvariant()) + System.Environment.NewLine + IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_EMAIL_REASON") + LocalizationUtility.GetLocalizedMessage("MSG_SCH_LOGIN_FAILED_GENERIC_MSG");
                        }
                        else if (strErrCode == "SCH_DISABLED")
                        {
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_DISABLE_SCH_JOB"), new string[] { OpType.ToLowerInvariant() });
                        }
                        else if (strErrCode == "LOCALPERMISSIONDENIED")
                        {
                            string sPortableDrive = string.Empty;
                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableDrive", ref sPortableDrive);
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR_PERM") + sPortableDrive + ":\\" + ResourceDictionary.Resources.GetResource("StrPortablePath") + "\\'.";
                        }
                        else if (strErrCode == "DRIVENOTCONNECTED")
                        {
                            // The drive message depends on the last set's kind, so it is built by
                            // CheckDriveConnectionStatusForSchBackup.
                            CheckDriveConnectionStatusForSchBackup(notifyViewModel, strLastBkSubset, strUserName);
                        }
                        else if (strErrCode == "DEVICENOTCONNECTED")
                        {
                            string sPortableNameType = string.Empty;
                            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "PortableNameAndType", ref sPortableNameType);
                            string[] arrPortable = sPortableNameType.Split(new char[] { '\b' }, StringSplitOptions.RemoveEmptyEntries);
                            string strDName = string.Empty;
                            if (arrPortable.Length > 1)
                            {
                                strDName = arrPortable[0];
                            }
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_DEVICE_NOT_CONNECTED"), LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH"), strDName);
                        }
                        else if (strErrCode == "MOBILEONLY")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + LocalizationUtility.GetLocalizedMessage("MSG_ACCT_MOBILE_ONLY");
                            // bShowUpgrade1 is passed on to SetVisibilityForGrids, which reads it
                            // only in the desktop-notification layout.
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "MISSEDBACKUP")
                        {
                            // A missed-backup code shows no pop-up here. That alert comes from the
                            // time-based check instead.
                            bShowError = false;
                        }
                        else if (strErrCode == "SERVICENOTRUNNING")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SERVICE_STOPPED"), Util.ProductName) + "\n\n" + LocalizationUtility.GetLocalizationString("MSG_FAIL_FOLLOW_STEPS") + "\n\n" + string.Format(AppResource.MKeys.MSG_SERVICE_RESTART_STEPS, ResourceDictionary.Resources.GetResource("ServiceDisplayName"));
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "EVS_ERR_DEVICEID_INVALID")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + "failed to get the device information";
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "EVS_ERR_DEVICEID_DELETED")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "DRIVE_NOT_CONNECTED")
                        {
                            notifyViewModel.ErrorMessage = "Note: " + AppResource.MKeys.MSG_MAPPEDDRIVE_DISCONNECTED;
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "EVS_LOGIN_ERR_UNAUTH_USER")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + AppResource.MKeys.MSG_SCHBKPRST_ERR_UNAUTHORIZED_ACC;
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "EVS_ERR_DEVICEID_NOT_FOUND")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "POWERINSUFFICIENT")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "Backup failed due to insufficient power.";
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "SHUTDOWN_INTERRUPTED_BKP")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has shut down unexpectedly.";
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "LOGOFF_INTERRUPTED_BKP")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has logged off unexpectedly.";
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "IDMACHINEBKSETERR")
                        {
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "DECODEFAILED")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("UTIL_DECODE_FAILED");
                            bShowUpgrade1 = true;
                        }
                        else
                        {
                            // An unknown code with zero counts falls back to the normal pop-up.
                            bDefaultNotification = true;
                        }
                    }
                    else
                    {
                        // Second table, used when the job transferred or checked at least one
                        // file.
                        if (strErrCode == "UNEXPECTEDERR")
                        {
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_LOG_BKP_UNEXP_ERR"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                        }
                        else if (strErrCode == "PVTKEYMISMATCH")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                        }
                        else if (strErrCode == "PVTKEYMISMATCH_RST")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_PVTENC_FAIL");
                        }
                        else if (strErrString == "OPRCANCEL")
                        {
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_CANCEL"), strLastBkSubset);
                        }
                        else if (strErrString == "OPRCANCEL_RST")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_OP_CANCEL");
                        }
                        else if (strErrCode == "OPRCANCEL_VERIFYBACKUPSETNOW")
                        {
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_BACKUPSETVERIFYNOWCLICKED"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                        }
                        else if (strErrCode == "OPRCANCEL_EXCLUDELISTCHANGED")
                        {
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_EXCLUDELISTCHANGED"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                        }
                        else if (strErrCode == "OPRCANCEL_FORCERESTART")
                        {
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_FORCERESTART"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                        }
                        else if (strErrCode == "OPRCANCEL_DEVICEID_NOT_FOUND")
                        {
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_OP_DEVICEID_NOT_FOUND"), LocalizationUtility.GetLocalizedMessage("MSG_LOG_OPTYPE_1"));
                        }
                        else if (strErrString == "UNAMEPSWMISMATCH")
                        {
                            notifyViewModel.ErrorMessage = Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_BKPOP_REASON_UIDPWD_MISMATCH"), LocalizationUtility.GetLocalizedMessage(bIsLocalBackup ? "MSG_LOG_OPTYPE_16" : "MSG_LOG_OPTYPE_1"));
                        }
                        else if (strErrString == "UNAMEPSWMISMATCH_RST")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_PERFORM_RESTOP_REASON_UIDPWD_MISMATCH");
                        }
                        else if (strErrCode == "LOGINFAILED_CANCEL")
                        {
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_CANC"), OpType.ToLowerInvariant());
                            bCheckUpgrade = false;
                        }
                        else if (strErrCode == "LOGINFAILED_MAINTENANCE")
                        {
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_MNTC"), OpType.ToLowerInvariant());
                        }
                        else if (strErrCode == "LOGINFAILED_EXPIRE")
                        {
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_EXP"), OpType.ToLowerInvariant());
                            bCheckUpgrade = false;
                        }
                        else if (strErrCode == "LOGINFAILED_BLOCKED")
                        {
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SCHBKPRST_ERR_ACC_BLOCKED"), OpType.ToLowerInvariant());
                        }
                        else if (strErrCode == "LOGINFAILED_PWD_RESET")
                        {
                            notifyViewModel.ErrorMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON") + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET") + System.Environment.NewLine + System.Environment.NewLine + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET_NOTE"), OpType.ToLowerInvariant());
                        }
                        else if (strErrCode == "SERVICENOTRUNNING")
                        {
                            notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SCHBKP_ERR") + string.Format(LocalizationUtility.GetLocalizedMessage("MSG_SERVICE_STOPPED"), Util.ProductName) + "\n\n" + LocalizationUtility.GetLocalizationString("MSG_FAIL_FOLLOW_STEPS") + "\n\n" + string.Format(AppResource.MKeys.MSG_SERVICE_RESTART_STEPS, ResourceDictionary.Resources.GetResource("ServiceDisplayName"));
                        }
                        else if (strErrCode == "DRIVE_NOT_CONNECTED")
                        {
                            notifyViewModel.ErrorMessage = "Note: " + AppResource.MKeys.MSG_MAPPEDDRIVE_DISCONNECTED;
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "EVS_LOGIN_ERR_UNAUTH_USER")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + AppResource.MKeys.MSG_SCHBKPRST_ERR_UNAUTHORIZED_ACC;
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "EVS_ERR_DEVICEID_NOT_FOUND" || strErrCode == "EVS_ERR_DEVICEID_DELETED")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + (UtilDedup.Instance.IsDedupServerUser(strUserName) ? AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL : AppResource.MKeys.EVS_ERR_DEVICE_DEL_REPLCAE_PVTKEYFAIL_NON_DEDUP);
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "SHUTDOWN_INTERRUPTED_BKP")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has shut down unexpectedly.";
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "LOGOFF_INTERRUPTED_BKP")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + "machine has logged off unexpectedly.";
                            bShowUpgrade1 = true;
                        }
                        else if (strErrCode == "DECODEFAILED")
                        {
                            notifyViewModel.ErrorMessage = IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("MSG_UNABLE_TO_CONTINUE_SCH") + IDComponent.Localization.LocalizationResourceManager.GetLocalizedMessage("UTIL_DECODE_FAILED");
                            bShowUpgrade1 = true;
                        }
                        else
                        {
                            bDefaultNotification = true;
                        }
                    }
                }

                if (bDefaultNotification)
                {
                    // The default pop-up decides the upgrade option from plan and QUOTALIMIT; the
                    // incoming bQuotaExceededMessage value is overwritten.
                    bQuotaExceededMessage = IsShowUpgrade(strUserName, false);
                    // A quota message is shown only for non-local jobs, and only when the quota
                    // flag is set.
                    if (CheckforQuotaExceed(strUserName) && !bIsLocalBackup)
                    {
                        notifyViewModel.ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_BKPOP_ABORTED_DUE_TO_EXCEEDED_QUOTA");
                        string strQuotaErrMsg = CheckAndSetErrorMessage(notifyViewModel.ErrorMessage);
                        if (!string.IsNullOrEmpty(strQuotaErrMsg))
                        {
                            notifyViewModel.ErrorMessage = strQuotaErrMsg;
                        }
                        // The quota error uses the error layout; false for is7daysalert keeps the
                        // check box available, and a message equal to the quota text makes
                        // SetVisibilityForGrids show the counts again.
                        SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, true, false);
                    }
                    else
                    {
                        string strStatusErrMsg = CheckAndSetErrorMessage(notifyViewModel.ErrorMessage);
                        if (!string.IsNullOrEmpty(strStatusErrMsg))
                        {
                            notifyViewModel.ErrorMessage = strStatusErrMsg;
                        }
                        // No pending error and no quota problem: the normal counts layout.
                        SetVisibilityForGrids(frmNotify, "desktopnotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, false, false);
                    }
                }
                else if (bShowError)
                {
                    // Cancelled and expired accounts get no upgrade option here, because
                    // bCheckUpgrade short-circuits the check.
                    bQuotaExceededMessage = bCheckUpgrade && IsShowUpgrade(strUserName, false);
                    string strTempErrMsg = CheckAndSetErrorMessage(notifyViewModel.ErrorMessage);
                    if (!string.IsNullOrEmpty(strTempErrMsg))
                    {
                        notifyViewModel.ErrorMessage = strTempErrMsg;
                    }
                    SetVisibilityForGrids(frmNotify, "errornotification", nTotCnt, nTotSyncCnt, nTotErrCnt, nTotBkdCnt, strNextTransferTime, bQuotaExceededMessage, bShowUpgrade1, false);
                }

                if (strErrString != "")
                {
                    ObjUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", "");
                }
                // ErrMsg is cleared after it is handled so the same error is not shown again on
                // the next pop-up.
                ObjUtil.WriteUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "ErrMsg", "");
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack, is traced.
                this.ObjUtil.Write_TrayTrace("Error in DestopNotifyViewModel.ShowBackupNotificationScreen1(), Reason: " + ex.ToString());
            }
        }

        /// <summary>
        /// The resource-backed file and section names must be loaded before anything else. Every
        /// profile read below builds its path from IBCOMMON, IBWINIDRIVEINI, ELMERAIDRIVE and
        /// IBWINSERVERINI, and would otherwise use null parts.
        /// </summary>
        public DesktopNotifyViewModel()
        {
            ObjUtil.Write_TrayTrace("DesktopNotificationViewmodel");
            this.IBCOMMON = ResourceDictionary.Resources.GetResource("IBCOMMON");
            this.SCHDATAFILE = ResourceDictionary.Resources.GetResource("schDataFile");
            this.IBWINIDRIVEINI = ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
            this.ELMERAIDRIVE = ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
            IBWINSERVERINI = ResourceDictionary.Resources.GetResource("IBWINSERVERINI");
            // Event subscriptions are made here and never removed in this class, so each new
            // instance adds another handler to the shared services.
            TcpOperations();

            // The name is loaded first because the quota read below uses UserProfile.
            SetUserName();
            GetErrorInfo();

            TrayViewModelService.Instance.QuotaHelper.GetQuotaValue(UserProfile, this);

            // Service events update the sync line, statistics visibility and schedule line on this
            // instance.
            TrayViewModelService.Instance.UpdateSyncUpdateStatusEvent += Instance_UpdateSyncUpdateStatusEvent;

            // Refreshes the sub-account flags on the shared model.
            IsSubAccount();
            TrayViewModelService.Instance.BackupStatusVisible += Instance_BackupStatusVisible;
            // Only TCPCommand messages are forwarded by the handler.
            IDComponent.TCP.TCPClientWrapper.Instance.MessageReceived += Instance_MessageReceived;
            TrayViewModelService.Instance.ShowUpgradeWindowEvent += Instance_ShowUpgradeWindowEvent;
            TrayViewModelService.Instance.SetGridVisibilityEvent += Instance_SetGridVisibilityEvent;
            
            TrayViewModelService.Instance.UpdateScheduledTimeEvent += Instance_UpdateScheduledTimeEvent;
            // This initialises the shared desktopViewModel held by the service, not necessarily
            // this instance.
            InitializeResources(TrayViewModelService.Instance.desktopViewModel);
        }

        public void Instance_ShowBackupNotificationEvent()
        {
        }

        /// <summary>
        /// Handler for the service's schedule-time event; it writes to this instance.
        /// </summary>
        private void Instance_UpdateScheduledTimeEvent(string message)
        {
            ScheduledTime = message;
        }


        private void Instance_SetGridVisibilityEvent(DesktopNotification obj)
        {
            var originalViewModel = (DesktopNotifyViewModel)obj.DataContext;
            string sUserName = string.Empty, sPwd = string.Empty;
            ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
        }


        /// <summary>
        /// Resets the four row labels, the title and the storage texts on the given model; a null
        /// model is skipped. Example: TotalQuota "50 GB" gives the protected-up-to text followed by
        /// "50 GB", while an empty TotalQuota leaves QuotaDetails as it was.
        /// </summary>
        void InitializeResources(DesktopNotifyViewModel vm)
        {
            try
            {
                if (vm != null)
                {
                    vm.FilesConsideredForBackup = LocalizationUtility.GetLocalizationString("MSG_LOG_FILES_CONSIDERED_FOR_BKP");
                    vm.FilesAlreadyPresentInAccount = LocalizationUtility.GetLocalizationString("MSG_LOG_FILES_ALREADY_PRESENT_IN_ACCT");
                    vm.FilesFailedToBackup = LocalizationUtility.GetLocalizationString("MSG_LOG_FILES_FAILED_TO_BKP");
                    vm.FilesBackedUpNow = LocalizationUtility.GetLocalizationString("MSG_LOG_FILES_BKDUP_NOW");
                    // The title is a fixed English string; ChangeDisplayTextToRestore supplies the
                    // localized one where it runs after this.
                    vm.StatusTitle = "Backup Status";
                    if (!string.IsNullOrEmpty(vm.TotalQuota))
                    {
                        vm.QuotaDetails = LocalizationUtility.GetLocalizationString("MSG_DATA_PROTECTED_UPTO") + vm.TotalQuota.ToString();
                    }
                    vm.MoreStorage = LocalizationUtility.GetLocalizationString("MSG_MORE_SPACE");
                }
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.InitializeResources: " + ex.Message);
            }
        }

        private void Instance_ShowUpgradeWindowEvent()
        {
        }

        /// <summary>
        /// Builds the reactivation address from the ReActivateLink resource with the logged-in name
        /// appended and opens it through OpenHelpUrl.
        /// </summary>
        private void ReactivateAccountCommandExecute(object obj)
        {
            try
            {
                string sUserName = string.Empty;

                ObjUtil.ReadUserProfile(AppPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "UserName", ref sUserName);
                Util.OpenHelpUrl(ResourceDictionary.Resources.GetResource("ReActivateLink") + sUserName);
            }
            catch (Exception ex)
            {
                this.ObjUtil.Write_TrayTrace("Error in DesktopNotifyViewModel.ReactivateAccountCommandExecute: " + ex.Message);
            }
        }

        /// <summary>
        /// Only TCPCommand messages reach RemoteLoadMethod; other message types are ignored.
        /// </summary>
        private void Instance_MessageReceived(object sender, TCPMessage message)
        {
            if (message is TCPCommand)
            {
                RemoteLoadMethod((message as TCPCommand));
            }
        }

        private void RemoteLoadMethod(TCPCommand tCPCommand)
        {
            var actionType = tCPCommand.Command;
        }

        private void BackupProgressResponseReceived(object sender, ProgressResponse e)
        {
        }
    }
}
