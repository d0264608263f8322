/*
 * Holds a schedule-backup model implementing IScheduleBackupModel with an empty constructor.
 */
namespace IxteZo.ScheduleBackupModel
{
    internal class ScheduleBackupModel : IScheduleBackupModel
    {
        public ScheduleBackupModel()
        {
        }
    }
}
