using System;
using System.Windows;
using IDUserControlLib.ViewModels.Folder_Selection;

namespace IDUserControlLib.Views.Windows.NetworkPathBox
{
    /// <summary>
    /// Asks for the credentials of the share behind a mapped drive or UNC path and connects to it.
    /// </summary>
    public partial class MapDriveAuthWindow : Window
    {
        /// <summary>True once the share was connected and its credentials saved.</summary>
        public bool status;

        public MapDriveAuthWindow(string driveLetter, string uncPath, bool mapDriveLetter)
        {
            InitializeComponent();
            var viewModel = new MapDriveAuthWindowViewModel(driveLetter, uncPath, mapDriveLetter);
            viewModel.RequestClose += connected => { status = connected; Close(); };
            DataContext = viewModel;
            // Callers disable the owner while the window is up; give it back on close.
            Closed += (s, e) => { if (Owner != null) Owner.IsEnabled = true; };
        }

        private void Connect_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = (MapDriveAuthWindowViewModel)DataContext;
            viewModel.Password = PasswordInput.Password;
            if (viewModel.ConnectCommand.CanExecute(null))
                viewModel.ConnectCommand.Execute(null);
        }
    }
}
