namespace BriveDor.ViewModels.Utility
{
    /// <summary>The product ids (resource "Id") by main window: backup and explore builds, sync and MAPI builds.</summary>
    public enum MainWindowNameEnum
    {
        BackupWin = 1,
        ExploreWin = 2,
        SyncWin = 3,
        MAPIWin = 4
    }
}
