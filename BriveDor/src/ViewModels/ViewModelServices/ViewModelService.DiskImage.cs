namespace BriveDor.ViewModels.ViewModelServices
{
    // Members the clone screen (CCBackupViewModel) and the server screens call.
    public sealed partial class ViewModelService
    {
        /// <summary>Shows the restore screen (true): the shell's restore tab is selected and the server popup closed.</summary>
        public void SetRestoreVisibility(bool visible)
        {
            ShellViewModel shell = ShellViewModel.Instance(null);
            shell.IsRestoreTabSelected = visible;
            if (visible)
                shell.IsServerPopupVisible = false;
        }

        /// <summary>True while a restore runs; a server screen then keeps its restore tab and changes nothing.</summary>
        public bool CheckServerRestoreProgress()
        {
            return IsRestoreInProgress;
        }
    }
}
