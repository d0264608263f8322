namespace IDComponent.Utility
{
    /// <summary>Level of a UI trace line.</summary>
    public enum UiTraceLevel
    {
        Info,
        Warning,
        Error
    }
}
