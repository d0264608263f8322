/*
 * Asks, through the shared TCP client wrapper, for the signed-in user's details to be loaded and,
 * when a scheduled backup is running or paused, for its status as well. The schedule state comes
 * from the status tag of the schedule data file. A status of "1" is then refined by the pause flag
 * in the user profile, and any other status by the disable-all flag. GetLastProgressData needs
 * CurrentUserData.Username to be set; without it the call fails and only a trace line is written.
 */
using Client.Utility;
using IDComponent.AppResource;
using IDComponent.Utility;
using IDComponent.TCP;
using System;
using System.Collections.Generic;

namespace BriveDor.ViewModels.Utility
{
    class ProgressData
    {
        static GlobalOperation GlobalOp = new GlobalOperation();
        static Util objUtil = new Util(GlobalOp.sLogPath, GlobalOp.sEXEPath, CurrentUserData.ProfileName);

        public static void GetLastProgressData()
        {
            try
            {
                TCPServer.WriteLog("Username LoadUserDetails: " + CurrentUserData.Username.ToLowerInvariant() + Environment.NewLine);
                TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.LOAD_USER_DETAILS, CurrentUserData.Username.ToLowerInvariant()));

                var status = CheckSchBkpStatus();

                // Status 1 (started) or 2 (paused) means there is a scheduled backup to report.
                // Statuses 3 and 4 send nothing more.
                if (status == 1 || status == 2)
                {
                    TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.LOAD_SCH_BACKUP_STATUS, CurrentUserData.Username.ToLowerInvariant()));
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ProgressData.GetLastProgressData: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// check scheduled backup status
        /// </summary>
        public static int CheckSchBkpStatus(List<string> backupSetNames = null)
        {
            // Returns 1 when the status tag is "1" and the pause flag is not "1". Returns 2 when
            // both are "1". Returns 4 when the status is anything else and the disable-all flag is
            // "1". Returns 3 otherwise, including on any exception.
            string resStatus = "", resValue = "";
            try
            {
                string filePath = ResourceDictionary.Resources.GetResource("schDataFile");
                // Without names, a single status tag is read. With names, the status is read for
                // those backup sets.
                if (backupSetNames == null)
                {
                    resStatus = objUtil.CustomXMLReadTagValue(GlobalOp.sLogPath + @"\IBCOMMON\", filePath, "status");
                }
                else
                {
                    resStatus = objUtil.CustomXMLReadTagValues(GlobalOp.sLogPath + @"\IBCOMMON\", filePath, "status", backupSetNames);
                }

                if (resStatus == "1")
                {
                    objUtil.ReadUserProfile(GlobalOp.sAppPath + @"IBCOMMON\", ClientConstants.IBWINIDRIVEINI, ClientConstants.ELMERAIDRIVE, "PAUSEBACKUP_SCH", ref resValue);

                    if (resValue != "" && resValue == "1")
                    {
                        return 2; //paused
                    }
                    return 1; //Started
                }
                else
                {
                    objUtil.ReadUserProfile(GlobalOp.sAppPath + @"IBCOMMON\", ClientConstants.IBWINIDRIVEINI, ClientConstants.ELMERAIDRIVE, "DisableAllSchdulers", ref resValue);

                    if (resValue != "" && resValue == "1")
                    {
                        return 4;
                    }
                    return 3;
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in ProgressData.CheckSchBkpStatus: " + ex.Message.ToString());
                return 3;
            }
        }
    }
}
