namespace IDComponent.TCP
{
    /// <summary>Kind of an entry in a session log; the number is the type that Util.Write_Log takes (0 info, 1 success, 2 error).</summary>
    public enum LogVerbosity
    {
        BKUPSTART = 0,
        COMPLTSUCC = 1,
        ERRORMSG = 2
    }
}
