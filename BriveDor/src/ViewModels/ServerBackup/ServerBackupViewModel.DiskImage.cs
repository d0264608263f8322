using System;
using System.Collections.Generic;
using System.Diagnostics;
using IDComponent.TCP;
using IDComponent.Utility;

namespace BriveDor.ViewModels.ServerBackup
{
    // The backup request of the system state, entire machine and disk image screens.
    public partial class ServerBackupViewModel
    {
        /// <summary>
        /// Writes the set (its type in BackupSets.xml, its items in the set file) and asks the
        /// service to run it: a StartBackupSet command whose command line holds the set name, set
        /// file, user and destination as the service's CommandBuilder.Parse reads them. An empty
        /// destination means the online (cloud) account. Returns false when the set can't be written
        /// or the request can't be sent.
        /// </summary>
        public bool StartServerBackup(string userName, string setName, BackupSetType setType, List<string> items, string destination)
        {
            try
            {
                if (!ObjUtil.WriteBackupSetXML(setName, userName, setType) || !ObjUtil.WriteBackupSetContent(setName, userName, items, 0, false, false))
                    return false;
                GlobalType.StructParams sp = new GlobalType.StructParams();
                sp.sUsername = userName;
                sp.sBksetName = setName;
                sp.sBksetFile = Util.JoinPath(Util.JoinPath(Util.JoinPath(ObjUtil.APPDATA_PATH, ObjUtil.IBCOMMON), userName), ObjUtil.GetBackupsetFilename(setName, userName) + ".txt");
                sp.sDestination = destination ?? string.Empty;
                sp.bIsLocalBackup = !string.IsNullOrEmpty(destination);
                sp.sProfileUser = Util.GetCurrentProfilename();
                ObjUtil.Write_UITrace("StartServerBackup: " + setType + " set " + setName + " to " + (sp.bIsLocalBackup ? destination : "online"));
                TCPClientWrapper.Instance.SendMessage(new ApplicationCommand("MAINUI", ApplicationCommands.StartBackupSet, new CommandBuilder(sp).ToString(),
                    Process.GetCurrentProcess().Id, Environment.UserName, setName));
                return true;
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in ServerBackupViewModel.StartServerBackup: " + ex.Message);
                return false;
            }
        }
    }
}
