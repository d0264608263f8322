namespace IDComponent.Utility
{
    /// <summary>Service part of IDLogger: a trace line where no Util instance is at hand.</summary>
    public static partial class IDLogger
    {
        public static void WriteTrace(string message)
        {
            new Util().Write_Trace(message);
        }
    }
}
