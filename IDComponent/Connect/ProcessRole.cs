namespace IDComponent.Connect
{
    /// <summary>Which program initialised <see cref="ApiTrustCache"/>.</summary>
    public enum ProcessRole
    {
        UI,
        Tray,
        Service
    }
}
