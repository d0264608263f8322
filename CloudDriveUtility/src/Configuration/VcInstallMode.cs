/*
 * Three ways the VC++ step can run; Blocking drives ShowWaitMessage.
 */
namespace CloudDriveUtility.Configuration
{
    public enum VcInstallMode
    {
        None,
        Blocking,
        Background
    }
}
