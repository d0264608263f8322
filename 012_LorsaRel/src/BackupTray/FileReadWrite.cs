using System;
using System.IO;
using System.Windows.Forms;
using IDComponent.Utility;

namespace BackupTray
{
    /// <summary>
    /// Finds the tray's two base folders: the local data path (written by the installer into the file
    /// named by "IBLocalAppPathFName" next to the exe, else the product's app-data folder) and the exe folder.
    /// Both come back with a trailing backslash, as callers append names directly.
    /// </summary>
    public class FileReadWrite
    {
        public void GetLocalandAppDataPath(ref string strLocalPath, ref string strExePath)
        {
            strExePath = Application.StartupPath;
            if (!strExePath.EndsWith("\\"))
                strExePath += "\\";
            strLocalPath = Util.GetLocalPath();
            if (!strLocalPath.EndsWith("\\") && !strLocalPath.EndsWith("/"))
                strLocalPath += "\\";
        }
    }
}
