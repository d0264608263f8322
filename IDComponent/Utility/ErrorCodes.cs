namespace IDComponent.Utility
{
    /// <summary>Outcome of preparing a backup destination.</summary>
    public enum ErrorCodes
    {
        Success = 0,
        MapedDriveAcessError = 1
    }
}
