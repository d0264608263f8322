namespace BriveDor.ViewModels.Utility
{
    /// <summary>App-wide GUI state: DisableActionMenu names the action (and its start time) that holds the action menu; empty when free.</summary>
    public static class Global
    {
        public static string DisableActionMenu { get; set; } = string.Empty;
    }

    /// <summary>Role the GUI's current task plays (BC_INIT: a backup being started from the backup grid).</summary>
    public enum RoleType
    {
        None,
        BC_INIT
    }

    /// <summary>The GUI's task service: which role the current task has.</summary>
    public class BriveDorTaskService
    {
        public static BriveDorTaskService Instance { get; } = new BriveDorTaskService();

        public RoleType Role { get; set; } = RoleType.None;
    }
}
