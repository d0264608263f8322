namespace IDComponent.AppResource
{
    /// <summary>Resource keys looked up by name (ResourceDictionary.GetResource(CResourceKey)).</summary>
    public enum CResourceKey
    {
        Id,
        IBCOMMON,
        IBWINIDRIVEINI,
        IBWINSERVERINI,
        ELMERAIDRIVE,
        BackupLocation,
        IBLocalAppPathFName,
        OpenFileLaunchStatus,
        PvtKeyFile,
        openfilepath,
        scheduletermfile
    }
}
