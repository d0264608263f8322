namespace IDComponent.TCP
{
    /// <summary>Program that sent a request.</summary>
    public enum EnumRequestSource
    {
        UI,
        BRIVEDOR,
        APP_PLATFORM_REMOTEMANAGE
    }
}
