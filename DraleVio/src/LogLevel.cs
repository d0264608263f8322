namespace DraleVio
{
    /// <summary>
    /// Severity of a log message; a logger drops messages below its minimum level.
    /// </summary>
    public enum LogLevel
    {
        Trace,
        Debug,
        Information,
        Warning,
        Error,
        Critical
    }
}
