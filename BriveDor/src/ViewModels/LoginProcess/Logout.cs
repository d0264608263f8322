/*
 * Ends the current user's session on this computer for one of six LogOffAccountReason values, then
 * raises the post-logout notification. LogOffFromAccount chooses a localized message and traces
 * it. It sets flags on ViewModelService.Instance, blanks or sets keys in the user's server INI
 * profile through Util, and reports the message through SetLogoutErrorMessage before calling
 * RaisePostLogout. The constructor copies paths and INI names into fields, while the user name,
 * profile name and app path used during logout come from a GlobalOperation created per call.
 * RaiseShowPvtKeyView forwards to a static event shared by all instances.
 */
using System;
using IDComponent.AppResource;
using IDComponent.Utility;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.LoginProcess
{
    internal class Logout
    {
        private string AppPath = string.Empty;
        private string ExePath = string.Empty;
        private string ProfileName = string.Empty;
        private string IBWINSERVERINI = string.Empty;
        private string IBWINIDRIVEINI = string.Empty;
        private string ELMERAIDRIVE = string.Empty;
        private string IBCOMMON = string.Empty;

        /// <summary>
        /// Static and nullable: handlers are shared across instances, and the event is null until
        /// something subscribes.
        /// </summary>
        public static event ShowPvtEncViewHandler? ShowPvtKeyView;

        private Client.Utility.GlobalOperation GlobalOp;
        private Util objUtil;

        /// <summary>
        /// Explicit values pin each reason to a number from 0 to 5, so reordering the members does
        /// not change their numbers.
        /// </summary>
        public enum LogOffAccountReason
        {
            DashboardDelete = 0,
            CloudDelete = 1,
            ComputerAdopted = 2,
            DeleteOrAdopted = 3,
            ComputerAdoptCancelled = 4,
            AccountCANCELLED = 5
        }

        /// <summary>
        /// Copies paths and INI and section names once; Util is built from these copies and serves
        /// all tracing and profile writes below.
        /// </summary>
        public Logout()
        {
            AppPath = CurrentUserData.AppPath;
            ExePath = CurrentUserData.ExePath;
            ProfileName = CurrentUserData.ProfileName;
            IBWINSERVERINI = ClientConstants.IBWINSERVERINI;
            IBWINIDRIVEINI = ClientConstants.IBWINIDRIVEINI;
            ELMERAIDRIVE = ClientConstants.ELMERAIDRIVE;
            IBCOMMON = "IBCOMMON";

            GlobalOp = new Client.Utility.GlobalOperation();
            objUtil = new Util(AppPath, ExePath, ProfileName);
        }

        /// <summary>
        /// The default reason DeleteOrAdopted keeps the initial message, sets IsDisconnect and
        /// blanks DeviceId and ServerRoot, but it neither deletes profile info nor writes a reason
        /// flag.
        /// </summary>
        public void LogOffFromAccount(LogOffAccountReason reason = LogOffAccountReason.DeleteOrAdopted)
        {
            try
            {
                // The key picks the dedup or non-dedup text from the live CurrentUserData user
                // name; DeleteOrAdopted keeps this value.
                string? error = LocalizationUtility.GetLocalizationString(UtilDedup.Instance.IsDedupServerUser(CurrentUserData.Username) ? "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG" : "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG_NON_DEDUP");
                // All deletes and INI writes below use this per-call GlobalOperation's user,
                // profile and app path rather than the GlobalOp field.
                var gOp = new Client.Utility.GlobalOperation();


                if (reason == LogOffAccountReason.CloudDelete || reason == LogOffAccountReason.DashboardDelete)
                {
                    error = LocalizationUtility.GetLocalizationString(UtilDedup.Instance.IsDedupServerUser(CurrentUserData.Username) ? "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG" : "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG_NON_DEDUP");
                    // For both delete reasons, profile info is deleted before any flag is written;
                    // if this throws, everything after it, including RaisePostLogout, is skipped.
                    DeleteComputerUtil.DeleteUserProfileInfo(gOp.sUsername, gOp.sprofilename, true);
                }
                else if (reason == LogOffAccountReason.ComputerAdopted)
                {
                    error = LocalizationUtility.GetLocalizationString(UtilDedup.Instance.IsDedupServerUser(CurrentUserData.Username) ? "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG" : "DELETE_ADOPT_ENCKEY_CHANGE_COMPUTER_LOGGOFF_MSG_NON_DEDUP");
                }
                else if (reason == LogOffAccountReason.ComputerAdoptCancelled)
                {
                    // The empty message still goes through tracing and SetLogoutErrorMessage, so
                    // no logout text is shown for this reason.
                    error = string.Empty;
                }
                else if (reason == LogOffAccountReason.AccountCANCELLED)
                {
                    error = "5"; // Account cancelled
                }

                objUtil.Write_UITrace("Machine logged out. Reason: " + error);
                ViewModelService.Instance.IsCreateSyncShortcut = false;
                objUtil.Write_UITrace("Machine logged out. Reason: " + reason.ToString());
                // DashboardDelete only sets its own flag; every other reason marks a disconnect
                // and blanks DeviceId and ServerRoot.
                if (reason == LogOffAccountReason.DashboardDelete)
                {
                    ViewModelService.Instance.IsDashBoardDelete = true;
                }
                else
                {
                    ViewModelService.Instance.IsDisconnect = true;
                    objUtil.WriteUserProfile(gOp.sAppPath + IBCOMMON + "\\" + gOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "DeviceId", string.Empty);
                    objUtil.WriteUserProfile(gOp.sAppPath + IBCOMMON + "\\" + gOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "ServerRoot", string.Empty);
                    objUtil.Write_Trace("Machine logged out. DeviceID/Serverroot values empty");
                }

                // Only AccountCANCELLED passes the user name along with the message.
                if (reason == LogOffAccountReason.AccountCANCELLED)
                {
                    ViewModelService.Instance.SetLogoutErrorMessage(error, gOp.sUsername);
                }
                else
                {
                    ViewModelService.Instance.SetLogoutErrorMessage(error, string.Empty);
                }

                // Reason flags are written after the message: AdoptLogout=1,
                // IS_DELETE_NOTIF_PENDING=1 or IsComputerDeleted=0; DashboardDelete and
                // DeleteOrAdopted write none.
                if (reason == LogOffAccountReason.ComputerAdopted)
                {
                    objUtil.WriteUserProfile(gOp.sAppPath + IBCOMMON + "\\" + gOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "AdoptLogout", "1");
                }
                else if (reason == LogOffAccountReason.CloudDelete)
                {
                    objUtil.WriteUserProfile(gOp.sAppPath + IBCOMMON + "\\" + gOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "IS_DELETE_NOTIF_PENDING", "1");
                }
                else if (reason == LogOffAccountReason.ComputerAdoptCancelled)
                {
                    objUtil.WriteUserProfile(gOp.sAppPath + IBCOMMON + "\\" + gOp.sUsername + "\\", IBWINSERVERINI,ELMERAIDRIVE, "IsComputerDeleted", "0");
                    objUtil.Write_Trace("Machine logged out. Reason: You have been logged out as this computer adoption is canceled by user.");
                }
                // Raised last and only when every step above succeeded, so listeners see the final
                // flags and INI values.
                ViewModelService.Instance.RaisePostLogout();

               

            }
            catch (Exception ex)
            {
                // Errors are only traced; the caller gets no result, and earlier writes are not
                // undone.
                objUtil.Write_UITrace("Error in Logout.LogOffFromAccount: " + ex.Message);
            }
        }

        public void RaiseShowPvtKeyView()
        {
            // The null check skips the call when nothing has subscribed.
            if(ShowPvtKeyView != null)
            {
                ShowPvtKeyView();
            }
        }
    }
}
