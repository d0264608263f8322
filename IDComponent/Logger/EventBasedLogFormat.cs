namespace IDComponent.Logger
{
    /// <summary>Session log lines that report an event's progress.</summary>
    public enum EventBasedLogFormat
    {
        Percent_Completion
    }
}
