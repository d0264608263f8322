/*
 * Ends the current user's session on this computer for one of six reasons in LogOffAccountReason.
 * LogOffFromAccount picks a localized logout message and traces it. It sets flags on the shared
 * ViewModelService instance, clears or sets keys in the user's server INI profile through Util,
 * and hands the message to SetLogoutErrorMessage; whether profile info is deleted and which extra
 * flag is written depend on the reason. The constructor copies paths and INI names into fields,
 * while the user name, profile name and app path used during logout come from a GlobalOperation
 * created inside the call. RaiseShowPvtKeyView only forwards to the static ShowPvtKeyView event.
 */
using IDComponent.Utility;
using System;

namespace BriveDor.ViewModels.LoginProcess
{
    internal class Logout
    {
        /// <summary>
        /// Static, so a handler attached through any instance is raised by RaiseShowPvtKeyView on
        /// every instance.
        /// </summary>
        public static event ShowPvtEncViewHandler ShowPvtKeyView;

        private string AppPath = string.Empty;
        private string ExePath = string.Empty;
        private string ProfileName = string.Empty;
        private string IBWINSERVERINI = string.Empty;
        private string IBWINIDRIVEINI = string.Empty;
        private string ELMERAIDRIVE = string.Empty;
        private string IBCOMMON = string.Empty;
        private Client.Utility.GlobalOperation GlobalOp;
        private Util objUtil;


        /// <summary>
        /// Copies the current user's paths and the INI file and section names once; later
        /// reassignments in CurrentUserData or ClientConstants do not reach these fields.
        /// </summary>
        public Logout()
        {
            AppPath = Utility.CurrentUserData.AppPath;
            ExePath = Utility.CurrentUserData.ExePath;
            ProfileName = Utility.CurrentUserData.ProfileName;
            IBWINSERVERINI = Utility.ClientConstants.IBWINSERVERINI;
            IBWINIDRIVEINI = Utility.ClientConstants.IBWINIDRIVEINI;
            ELMERAIDRIVE = Utility.ClientConstants.ELMERAIDRIVE;
            IBCOMMON = "IBCOMMON";
            GlobalOp = new Client.Utility.GlobalOperation();
            // Util is built from the copied paths and handles every trace line and profile write
            // in LogOffFromAccount.
            objUtil = new Util(AppPath, ExePath, ProfileName);
        }

        /// <summary>
        /// The default reason DeleteOrAdopted keeps the initial message, blanks DeviceId and
        /// ServerRoot, and deletes profile info near the end rather than at the start.
        /// </summary>
        public void LogOffFromAccount(LogOffAccountReason reason = LogOffAccountReason.DeleteOrAdopted)
        {
            try
            {
                // The message key depends on whether the live CurrentUserData user is a dedup
                // server user; DeleteOrAdopted keeps this value because no branch below replaces
                // it.
                string strLogOffMessage = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString(UtilDedup.Instance.IsDedupServerUser(Utility.CurrentUserData.Username)? "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG": "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG_NON_DEDUP");
                // The deletes and INI writes take user name, profile name and app path from this
                // new GlobalOperation, not from the GlobalOp field or the constructor's copies.
                var dm = new Client.Utility.GlobalOperation();
                if (reason == LogOffAccountReason.CloudDelete || reason == LogOffAccountReason.DashboardDelete)
                {
                    strLogOffMessage = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString(UtilDedup.Instance.IsDedupServerUser(Utility.CurrentUserData.Username) ? "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG" : "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG_NON_DEDUP");
                    // Both delete reasons remove stored profile info before any flag is written;
                    // if this throws, every later step is skipped and only the catch runs.
                    DeleteComputerUtil.DeleteUserProfileInfo(dm.sUsername, dm.sprofilename, true);
                }
                else if (reason == LogOffAccountReason.ComputerAdopted)
                {
                    strLogOffMessage = IDUserControlLib.ViewModels.Utility.LocalizationUtility.GetLocalizationString(UtilDedup.Instance.IsDedupServerUser(Utility.CurrentUserData.Username)? "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG":"DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG_NON_DEDUP");
                }
                else if (reason == LogOffAccountReason.ComputerAdoptCancelled)
                {
                    // Case where Computer was deleted, but later moved to different account(cancel CAI  in case of dedup, then we should not show any log off message)
                    strLogOffMessage = string.Empty;
                }
                else if (reason == LogOffAccountReason.AccountCANCELLED)
                {
                    // The literal "5" is traced and later passed, together with the user name, to
                    // SetLogoutErrorMessage.
                    strLogOffMessage = "5";
                }
                // Two trace lines are written: this one with the message text, which may be empty,
                // and the next with the enum name.
                objUtil.Write_UITrace("Machine logged out. Reason: " + strLogOffMessage);
                BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.IsCreateSyncShortcut = false;
                objUtil.Write_UITrace("Machine logged out. Reason: "+ reason.ToString());
                // Only DashboardDelete leaves DeviceId and ServerRoot in place; every other reason
                // marks a disconnect and blanks both keys.
                if (reason == LogOffAccountReason.DashboardDelete)
                {
                    BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.IsDashBoardDelete = true;
                }
                else
                {
                    BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.IsDisconnect = true;
                    objUtil.WriteUserProfile(dm.sAppPath + IBCOMMON + "\\" + dm.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DeviceId", string.Empty);
                    objUtil.WriteUserProfile(dm.sAppPath + IBCOMMON + "\\" + dm.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ServerRoot", string.Empty);
                    objUtil.Write_Trace("Machine logged out. DeviceID/Serverroot values empty");
                }
                // Only AccountCANCELLED passes the user name with the message; every other reason
                // passes an empty name.
                if (reason == LogOffAccountReason.AccountCANCELLED)
                    BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.SetLogoutErrorMessage(strLogOffMessage, dm.sUsername);
                else
                    BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.SetLogoutErrorMessage(strLogOffMessage, string.Empty);

                //delete user info incase of delete/adopted only.
                if (reason == LogOffAccountReason.DeleteOrAdopted)
                {
                    // DeleteOrAdopted reaches this delete after DeviceId and ServerRoot have
                    // already been blanked and the message has been set.
                    DeleteComputerUtil.DeleteUserProfileInfo(dm.sUsername, dm.sprofilename, true);
                }
                //flag as AdoptLogout
                if (reason == LogOffAccountReason.ComputerAdopted)
                {
                    // Reason flags come last: AdoptLogout=1 for adoption,
                    // IS_DELETE_NOTIF_PENDING=1 for a cloud delete, IsComputerDeleted=0 for a
                    // cancelled adoption; the other reasons write none.
                    objUtil.WriteUserProfile(dm.sAppPath + IBCOMMON + "\\" + dm.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "AdoptLogout", "1");
                }
                else if (reason == LogOffAccountReason.CloudDelete)
                {
                    objUtil.WriteUserProfile(dm.sAppPath + IBCOMMON + "\\" + dm.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "IS_DELETE_NOTIF_PENDING", "1");
                }
                else if (reason == LogOffAccountReason.ComputerAdoptCancelled)
                {
                    objUtil.WriteUserProfile(dm.sAppPath + IBCOMMON + "\\" + dm.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "IsComputerDeleted", "0");
                    objUtil.Write_Trace("Machine logged out. Reason: You have been logged out as this computer adoption is canceled by user.");
                }
            }
            catch (Exception ex)
            {
                // A failure is only traced with ex.Message; the caller gets no signal, and flags
                // and writes made before the throw stay in place.
                objUtil.Write_UITrace("Error in Logout.LogOffFromAccount: " + ex.Message);
            }
        }

        /// <summary>
        /// Members take C# default numbering 0 to 5 in declaration order, so reordering them
        /// changes their numeric values.
        /// </summary>
        public enum LogOffAccountReason
        {
            DashboardDelete,
            CloudDelete,
            ComputerAdopted,
            DeleteOrAdopted,
            ComputerAdoptCancelled,
            AccountCANCELLED
        }

        public void RaiseShowPvtKeyView()
        {
            // The null-conditional invoke does nothing when no handler is attached.
            ShowPvtKeyView?.Invoke();
        }

    }
}
