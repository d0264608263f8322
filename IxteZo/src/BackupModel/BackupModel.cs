/*
 * Carries display details for one backup entry, such as name, size, file count and folder flag. It
 * also reads and writes backup-set definitions and asks a running service to start a backup. Each
 * public method passes its arguments straight to a private one. Both XML methods build a fresh
 * Util rooted at a fixed ProgramData folder and the application's base directory, so no state is
 * kept between calls. BackupNow sends a command message over a TCPClient that the caller supplies.
 */
using IDComponent.Utility;
using System;
using System.Collections.Generic;
using IDComponent.AppResource;
using IDComponent.TCP;
using System.Diagnostics;

namespace IxteZo.BackupModel
{
    public class BackupModel : ElmeRaModel
    {
        public string FileName { get; set; }
        public string FileSize { get; set; }
        public int FilesCount { get; set; }
        public bool IsFolder { get; set; }

        public void ReadBackupSetXml(string backupSetName, string userName, ref List<string> content)
        {
            InternalReadBackupSetXml(backupSetName, userName, ref content);
        }

        /// <summary>
        /// The lines read are added to the caller's list through the ref parameter. A new Util is
        /// built on every call.
        /// </summary>
        private void InternalReadBackupSetXml(string backupSetName, string userName, ref List<string> content)
        {
            Util util = new Util(@"C:\ProgramData\Brivedor\", AppDomain.CurrentDomain.BaseDirectory);
            util.ReadBackupSetContent(backupSetName, userName, ref content);
        }

        public void WriteBackupSetToXml(string backupSetName, string userName, BackupSetType backupSetType, string content)
        {
            InternalWriteBackupSetToXml(backupSetName, userName, backupSetType, content);
        }

        /// <summary>
        /// The set definition is written before its content, so the content file always follows a
        /// definition written in the same call.
        /// </summary>
        private void InternalWriteBackupSetToXml(string backupSetName, string userName, BackupSetType backupSetType, string content)
        {
            Util objUtil = new Util(@"C:\ProgramData\Brivedor\", AppDomain.CurrentDomain.BaseDirectory);
            objUtil.WriteBackupSetXML(backupSetName, userName, backupSetType);
            objUtil.WriteBackupSetContent(backupSetName, userName, content);
        }

        public void BackupNow(string structParams, TCPClient tcpClient,string BackupSetName)
        {
            InternalBackupNow(structParams, tcpClient, BackupSetName);
        }

        /// <summary>
        /// The command identifies the sender as "MAINUI". It also carries the current process ID
        /// and the Windows user name, along with the parameter string and the set name.
        /// </summary>
        private void InternalBackupNow(string structParams, TCPClient tcpClient, string BackupSetName)
        {
            ApplicationCommand appCmd = new ApplicationCommand("MAINUI", ApplicationCommands.StartBackupSet, structParams,
                Process.GetCurrentProcess().Id,
                Environment.UserName,BackupSetName);
            SendMessage(appCmd, tcpClient);
        }

        /// <summary>
        /// The message is handed to the client as is. Connecting and handling errors are left to
        /// TCPClient and its caller.
        /// </summary>
        public void SendMessage(TCPMessage message, TCPClient tcpClient)
        {
            tcpClient.SendMessage(message);
        }
    }
}
