namespace IxteZo.AdvanceBackupModel
{
    /// <summary>
    /// What AdvanceBackupModel offers its users; the main app reaches the model only through its public types, so the
    /// interface names no members.
    /// </summary>
    public interface IAdvanceBackupModel
    {
    }
}
