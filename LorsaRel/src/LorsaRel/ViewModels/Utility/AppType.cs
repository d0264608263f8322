namespace LorsaRel.ViewModels.Utility
{
    /// <summary>
    /// The job kind leading a progress message ("&lt;number&gt;::&lt;item/&gt;"): Backup and LocalBackup
    /// are the service's IDComponent.TCP.ProgressType numbers; the archive and residual kinds follow them.
    /// </summary>
    public enum AppType : short
    {
        Backup = (short)IDComponent.TCP.ProgressType.Backup,
        LocalBackup = (short)IDComponent.TCP.ProgressType.LocalBackup,
        Archive = 19,
        LocalArchive = 20,
        ResidualBackup = 21,
        ResidualLocal = 22
    }
}
