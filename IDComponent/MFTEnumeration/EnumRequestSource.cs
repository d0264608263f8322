namespace IDComponent.MFTEnumeration
{
    /// <summary>
    /// Who asked for a backup set to be enumerated.
    /// </summary>
    public enum EnumRequestSource
    {
        UI,
        BRIVEDOR,
        APP_PLATFORM_REMOTEMANAGE
    }
}
