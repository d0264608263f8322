using IDComponent.Utility;

namespace BriveDor.ViewModels.Utility
{
    /// <summary>Clears what this computer keeps for an account whose computer (backup location) was deleted.</summary>
    public static class DeleteComputerUtil
    {
        /// <summary>
        /// Deletes the account's folder under IBCOMMON (backup sets, server profile, saved
        /// credentials); with clearLogin "remember me" (StatusKey) is turned off, so the next start shows the login.
        /// </summary>
        public static bool DeleteUserProfileInfo(string userName, string profileName, bool clearLogin)
        {
            if (string.IsNullOrEmpty(userName))
                return false;
            Util util = new Util(CurrentUserData.AppPath, CurrentUserData.ExePath, Util.StripSpecialChars(profileName));
            bool deleted = Util.ForceDeleteDirectory(Util.JoinPath(Util.JoinPath(util.APPDATA_PATH, util.IBCOMMON), userName.Trim()));
            if (clearLogin)
            {
                util.WriteUserProfile(Util.JoinPath(util.APPDATA_PATH, util.IBCOMMON), util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "StatusKey", "0");
            }
            util.Write_Trace("DeleteUserProfileInfo: " + userName + " deleted=" + deleted);
            return deleted;
        }
    }
}
