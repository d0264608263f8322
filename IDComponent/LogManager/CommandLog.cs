using System;

namespace IDComponent.LogManager
{
    /// <summary>One logged command (such as a license check) with its outcome, written by FileLogger.LogToFile.</summary>
    public class CommandLog
    {
        public string CommandId { get; set; }
        public string UserName { get; set; }
        public string AccountUsername { get; set; }
        public string DeviceId { get; set; }
        public int ProcessId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string Status { get; set; }
        public string ErrorDescription { get; set; }
    }
}
