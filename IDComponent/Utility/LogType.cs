namespace IDComponent.Utility
{
    /// <summary>Kind of a trace line.</summary>
    public enum LogType
    {
        INFO,
        ERROR,
        PASS,
        FILE
    }
}
