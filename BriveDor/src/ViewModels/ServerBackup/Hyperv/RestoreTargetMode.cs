namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    /// <summary>Where a Hyper-V restore goes: back into Hyper-V Manager as a VM, or out as virtual disk files.</summary>
    public enum RestoreTargetMode
    {
        HyperVManager,
        VirtualDisk
    }
}
