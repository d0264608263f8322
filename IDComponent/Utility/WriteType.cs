namespace IDComponent.Utility
{
    /// <summary>Kind of a session log line.</summary>
    public enum WriteType
    {
        Information,
        Success,
        Error
    }
}
