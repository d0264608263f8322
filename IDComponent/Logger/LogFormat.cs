namespace IDComponent.Logger
{
    /// <summary>Kind of a session log line.</summary>
    public enum LogFormat
    {
        Info,
        Error,
        AppVersion
    }
}
