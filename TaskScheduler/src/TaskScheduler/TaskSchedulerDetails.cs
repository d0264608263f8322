/*
 * Carries the name, description, account, program, arguments and repeat interval for one scheduled
 * Windows task.
 */
namespace TaskScheduler
{
    public class TaskSchedulerDetails
    {
        public string SchedulerName { get; set; }
        public string TaskDescription { get; set; }
        public string ExecutionPath { get; set; }
        public string UserProfile { get; set; }
        public string Arguements { get; internal set; }
        public string Interval { get; set; }
    }
}
