namespace IDComponent.Utility
{
    /// <summary>Results of the destination folder checks.</summary>
    public enum ErrorCodes
    {
        Success = 0,
        InvalidAccess = 1,
        InvalidPath = 2,
        MapedDriveAcessError = 3
    }
}
