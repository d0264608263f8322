namespace IDComponent.Utility
{
    /// <summary>Trace lines of code that has no Util at hand (program starts, pipe servers).</summary>
    public static class IDLogger
    {
        public static void WriteTrace(string message)
        {
            new Util(Util.GetLocalPath(), string.Empty).Write_Trace(message);
        }
    }
}
