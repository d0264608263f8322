/*
 * Enumerations for the VMware endpoint kind and the backup type, plus a struct that carries one
 * backup's sync state.
 */
using System;

namespace VmwareBackup
{
    public enum VMWARETYPE
    {   
        NONE = 0,
        ESXI = 1,
        VCENTER = 2
    }
    public enum BackupType
    {
        NONE = 0,
        FULL = 1,
        INCREMENTAL = 2
    }
    public struct SplitBackupSyncInfo
    {
        public BackupType backupType;
        public Boolean isSync;
        public string sessionId;
        public long mdt;
    }

}
