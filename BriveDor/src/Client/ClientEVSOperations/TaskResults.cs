namespace Client.ClientEVSOperations
{
    /// <summary>Outcome of an engine operation run as a task: whether it ran, and the engine's errors.</summary>
    public class TaskResults
    {
        public bool isExecuted;
        public string errors = string.Empty;
    }
}
