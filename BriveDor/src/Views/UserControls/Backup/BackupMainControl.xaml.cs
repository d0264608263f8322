/*
 * Main backup screen that creates a BackupViewModel and passes it this control. It sends focus to
 * the online radio button or the backup grid depending on which side is clicked. Enter on the
 * focused edit button runs its command.
 */
using BriveDor.ViewModels;
using BriveDor.ViewModels.Backup;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveDor.Views.UserControls.Backup
{
    /// <summary>
    /// Interaction logic for BackupMainControl.xaml
    /// </summary>
    public partial class BackupMainControl : UserControl
    {
        public BackupMainControl()
        {
            InitializeComponent();
            this.DataContext = new BackupViewModel(this);
        }

        private void LeftGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            rbtnOnline.Focus();
        }

        private void RightGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The backup grid only takes focus while the mapped drive backup view is hidden.
            if (!MappedDriveBackup.IsVisible)
                backUpControl.backupGrid.Focus();
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && EditButton.IsFocused)
            {
                // The command runs with a null parameter only when it allows that, and Handled
                // then stops Enter from being processed further.
                if (EditButton.Command != null && EditButton.Command.CanExecute(null))
                {
                    EditButton.Command.Execute(null);
                    e.Handled = true;
                }
            }
        }
    }
}
