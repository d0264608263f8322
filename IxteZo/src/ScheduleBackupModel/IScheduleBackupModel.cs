namespace IxteZo.ScheduleBackupModel
{
    /// <summary>
    /// What ScheduleBackupModel offers its users; the main app reaches the model only through its public types, so the
    /// interface names no members.
    /// </summary>
    public interface IScheduleBackupModel
    {
    }
}
