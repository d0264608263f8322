/*
 * Tracks which one of four inner controls the host shows, through one shared instance reached via
 * Instance. The selection is a single nullable field, and each visibility flag compares it with
 * one enum value, so at most one flag is true. Only ShowControl changes the selection, and it
 * raises change notifications for all four flags.
 */
namespace BriveDor.ViewModels.AElmeRas
{
    /// <summary>
    /// ViewModel that decides which AI backup inner control to display
    /// inside the AElmeRaMainControl host.
    /// </summary>
    internal class AElmeRaMainControlViewModel : BaseViewModels.BaseViewModel
    {
        private static readonly AElmeRaMainControlViewModel instance = new AElmeRaMainControlViewModel();

        public static AElmeRaMainControlViewModel Instance
        {
            get { return instance; }
        }

        private AElmeRaMainControlViewModel()
        {
        }

        /// <summary>
        /// Null until ShowControl first runs, so every flag below reads false and no inner control
        /// is shown.
        /// </summary>
        private AElmeRaControlType? selectedControlType;

        public bool IsClaudeBackupVisible
        {
            get { return selectedControlType == AElmeRaControlType.Claude; }
        }

        public bool IsCursorBackupVisible
        {
            get { return selectedControlType == AElmeRaControlType.Cursor; }
        }

        public bool IsClineBackupVisible
        {
            get { return selectedControlType == AElmeRaControlType.Cline; }
        }

        public bool IsCodexBackupVisible
        {
            get { return selectedControlType == AElmeRaControlType.Codex; }
        }

        /// <summary>
        /// All four names are raised because a switch, say from Claude to Cursor, turns one flag
        /// off and another on; raising only the new one would leave the old control shown.
        /// </summary>
        public void ShowControl(AElmeRaControlType controlType)
        {
            this.selectedControlType = controlType;
            this.RaisePropertyChanged("IsClaudeBackupVisible");
            this.RaisePropertyChanged("IsCursorBackupVisible");
            this.RaisePropertyChanged("IsClineBackupVisible");
            this.RaisePropertyChanged("IsCodexBackupVisible");
        }
        /// <summary>
        /// Leaves selectedControlType unchanged, so the same inner control stays selected.
        /// </summary>
        public void SchedulerBackButtonClick()
        {
            ShellViewModel shell = ShellViewModel.Instance(new string[0]);
            shell.IsAElmeRaGridVisible = true;
            shell.IsAIPopupVisible = false;
        }
    }
}
