/*
 * Exposes four commands, one per backup type, for a popup to bind. Each command sets the shell's
 * grid flag to true and then asks the shared main control view model to select its type, so the
 * grid flag is set before the inner control changes. The four handlers are identical apart from
 * the enum value they pass.
 */
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.AElmeRas
{
    internal class AElmeRaPopupViewModel : BaseViewModels.BaseViewModel
    {
        public RelayCommand ShowClaudeBackupCommand { get; set; }
        public RelayCommand ShowCursorBackupCommand { get; set; }
        public RelayCommand ShowClineBackupCommand { get; set; }
        public RelayCommand ShowCodexBackupCommand { get; set; }
        public AElmeRaPopupViewModel()
        {
            // The command parameter o is ignored by all four commands.
            ShowClaudeBackupCommand = new RelayCommand(o => this.ShowClaudeBackupCommandExecute());
            ShowCursorBackupCommand = new RelayCommand(o => this.ShowCursorBackupCommandExecute());
            ShowClineBackupCommand = new RelayCommand(o => this.ShowClineBackupCommandExecute());
            ShowCodexBackupCommand = new RelayCommand(o => this.ShowCodexBackupCommandExecute());
        }
        private void ShowClaudeBackupCommandExecute()
        {
            // When the grid is already visible the flag is first set to false, so it goes false
            // and then true instead of being written true twice; when it starts false, only the
            // true write happens.
            if (ShellViewModel.Instance(null).IsAElmeRaGridVisible)
            {
                ShellViewModel.Instance(null).IsAElmeRaGridVisible = false;
            }
            ShellViewModel.Instance(null).IsAElmeRaGridVisible = true;
            // Runs after the grid flag is set and replaces any earlier selection, so only this
            // type's flag ends up true.
            AElmeRaMainControlViewModel.Instance.ShowControl(AElmeRaControlType.Claude);
        }

        /// <summary>
        /// Same sequence as the Claude handler, selecting Cursor.
        /// </summary>
        private void ShowCursorBackupCommandExecute()
        {
            if (ShellViewModel.Instance(null).IsAElmeRaGridVisible)
            {
                ShellViewModel.Instance(null).IsAElmeRaGridVisible = false;
            }
            ShellViewModel.Instance(null).IsAElmeRaGridVisible = true;
            AElmeRaMainControlViewModel.Instance.ShowControl(AElmeRaControlType.Cursor);
        }

        /// <summary>
        /// Same sequence as the Claude handler, selecting Cline.
        /// </summary>
        private void ShowClineBackupCommandExecute()
        {
            if (ShellViewModel.Instance(null).IsAElmeRaGridVisible)
            {
                ShellViewModel.Instance(null).IsAElmeRaGridVisible = false;
            }
            ShellViewModel.Instance(null).IsAElmeRaGridVisible = true;
            AElmeRaMainControlViewModel.Instance.ShowControl(AElmeRaControlType.Cline);
        }

        /// <summary>
        /// Same sequence as the Claude handler, selecting Codex.
        /// </summary>
        private void ShowCodexBackupCommandExecute()
        {
            if (ShellViewModel.Instance(null).IsAElmeRaGridVisible)
            {
                ShellViewModel.Instance(null).IsAElmeRaGridVisible = false;
            }
            ShellViewModel.Instance(null).IsAElmeRaGridVisible = true;
            AElmeRaMainControlViewModel.Instance.ShowControl(AElmeRaControlType.Codex);
        }
    }
}
