/*
 * Six install scenarios, split between 64-bit and 32-bit operating systems.
 */
namespace CloudDriveUtility.Configuration
{
    public enum SyncInstallScenario
    {
        Os64ExistingUserBackgroundVc,
        Os64ExistingUserComplete,
        Os64FreshInstall,
        Os64Copy64BitOnly,
        Os32CopyOnly,
        Os32InstallAndCopy
    }
}
