/*
 * The contract BackupModel implements: saving and loading a backup set by set name and user, and
 * starting a backup over TCP.
 */
using IDComponent.TCP;
using IDComponent.Utility;
using System.Collections.Generic;

namespace IxteZo.BackupModel
{
    public interface ElmeRaModel
    {
        void WriteBackupSetToXml(string backupSetName, string userName, BackupSetType backupSetType, string content);
        void ReadBackupSetXml(string backupSetName, string userName, ref List<string> content);
        void BackupNow(string structParams, TCPClient tcpClient,string BackupSetName);
    }
}
