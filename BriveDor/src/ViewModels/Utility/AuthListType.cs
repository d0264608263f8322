namespace BriveDor.ViewModels.Utility
{
    /// <summary>Which listing a restore tree (or the device list) is built from.</summary>
    public enum AuthListType
    {
        OnlineTreeview,
        LocalTreeview,
        WimlibLocalTreeview,
        SnaphotTreeview,
        TrashTreeview,
        CompleteTreeView,
        HYPERV_BACKUP
    }
}
