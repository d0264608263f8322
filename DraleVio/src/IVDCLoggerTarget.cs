namespace DraleVio
{
    /// <summary>
    /// Where a logger writes its messages (file, console, ...).
    /// </summary>
    public interface IVDCLoggerTarget
    {
        void Write(VDCLogMessage message);
    }
}
