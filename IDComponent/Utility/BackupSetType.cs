namespace IDComponent.Utility
{
    /// <summary>Kind of a backup set (decides its file name, folder and destination).</summary>
    public enum BackupSetType
    {
        Normal, BackupNow, Backup, BackupData, NEW_BACKUPSET, Settings,
        Online, OnlineBackup, OnlineBackupSet, Cloud,
        Local, LocalBackup, LocalBackupSet, LocalUserProfile, LatestBackupset, Express, Express_Backup,
        MappedDrive, NETWORK, NetworkBackup, SAN,
        FileSystem, AI, IDMachineBkset, DiskImage, ImageBackupSets, Wimlib, Wimlib_ImageBackupSets, SystemState,
        // MSSQL and OracleBkpSet are the names the scheduler and the Oracle tab give the SQL Server and Oracle sets
        SQL, MSSQL = SQL, VssMsSql, MySQL, Oracle, OracleBkpSet = Oracle, Exchange, ExchangeDatabase, SharePoint, SharePointOnline,
        Office, VMware, HyperV, Office365
    }
}
