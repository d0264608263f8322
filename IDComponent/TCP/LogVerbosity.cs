namespace IDComponent.TCP
{
    /// <summary>Kind of an entry in the service log.</summary>
    public enum LogVerbosity
    {
        BKUPSTART,
        COMPLTSUCC,
        ERRORMSG
    }
}
