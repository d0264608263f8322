using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup
{
    /// <summary>
    /// The server popup's choice: its buttons pass a server's name, ServerBackupMainControl shows
    /// that server's screen, and the shell selects the server tab and closes the popup.
    /// </summary>
    public partial class ServerBackupViewModel
    {
        private string selectedServer;
        private bool isServerTabSelected;
        private RelayCommand selectServerCommand;

        public string SelectedServer { get { return selectedServer; } set { SetProperty(ref selectedServer, value); } }

        public bool IsServerTabSelected { get { return isServerTabSelected; } set { SetProperty(ref isServerTabSelected, value); } }

        public RelayCommand SelectServerCommand
        {
            get
            {
                return selectServerCommand ?? (selectServerCommand = new RelayCommand(o =>
                {
                    SelectedServer = o as string;
                    IsServerTabSelected = true;
                    ShellViewModel.Instance(null).IsServerPopupVisible = false;
                }));
            }
        }
    }
}
