using BriveDor.ViewModels.ServerBackup.VMWare;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveDor.Views.Windows.Server_Backup.VMware
{
    /// <summary>
    /// Interaction logic for VMwareRestoreWindow.xaml
    /// </summary>
    public partial class VMwareRestoreWindow : Window
    {
        private VMwareRestoreViewModel _viewModel;
        VMWareViewModel vmwareViewModel;

        public VMwareRestoreWindow()
        {
            InitializeComponent();
            // The restore view model comes from the shared VMWareViewModel instance, not a new
            // one, so values entered earlier in the session are shown again.
            _viewModel = VMWareViewModel.Instance.VMwareRestoreVM;
            this.DataContext = _viewModel;


            vmwareViewModel = VMWareViewModel.Instance;
            // PasswordBox.Password cannot be data-bound, so the box is filled here from the stored
            // password and kept current through the update events below.
            passwordBox.Password = vmwareViewModel.VMWarePassword;
            // Either view model can push a new password; both are routed to the same handler.
            vmwareViewModel.UpdateVMWarePassword += SBViewModel_UpdateVMWarePassword;
            _viewModel.UpdateVMWarePassword += SBViewModel_UpdateVMWarePassword;
            _viewModel.CloseVMwarePopup += Close;

            // This runs after the box is filled and the handlers are attached, so any password
            // update it raises reaches the box.
            vmwareViewModel.VMWareLoginSelectionchanged();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            { DragMove(); }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The owner is re-enabled on close because it is disabled while this dialog is open.
            // If there is no owner, the exception is swallowed.
            _viewModel.CloseVMwarePopup -= Close;
            try { if (Owner.IsEnabled == false) { Owner.IsEnabled = true; } }
            catch (System.Exception) { }
        }

        // Event handler to update the password in PasswordBox
        private void SBViewModel_UpdateVMWarePassword(string val)
        {
            passwordBox.Password = val;
        }

        private void vmOverwriteCheckbox_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            var viewModel = vmwareViewModel;
            if (viewModel != null)
            {
                foreach (var vm in viewModel.SelectedVMs)
                {
                    vm.IsNewVM = false;
                }
            }
        }

        private void vmOverwriteCheckbox_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            var viewModel = vmwareViewModel;
            if (viewModel != null)
            {
                foreach (var vm in viewModel.SelectedVMs)
                {
                    vm.IsNewVM = true;
                }
            }
        }

        #region Cursor focus methods
        /// <summary>
        /// Move the cursor to end of text when focused
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveCursorToEnd(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cast the sender to TextBox to access its Text property
            var textBox = sender as TextBox;

            // Check if the TextBox is not null and contains text
            if (textBox != null)
            {
                // Set the CaretIndex to the end of the text
                textBox.CaretIndex = textBox.Text.Length;
            }
        }

        /// <summary>
        /// Move the cursor to end of text when focused
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ComboBox_MoveCursorToEnd(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Cast the sender to ComboBox to access its Text property
            var comboBox = sender as ComboBox;

            // Check if the ComboBox is not null and contains text
            if (comboBox != null)
            {
                // Get the editable text box inside ComboBox
                var editableTextBox = comboBox.Template.FindName("PART_EditableTextBox", comboBox) as TextBox;

                // The template part exists only when the template provides it, so a null result is
                // skipped.
                if (editableTextBox != null)
                {
                    editableTextBox.CaretIndex = editableTextBox.Text.Length;
                }
            }
        }
        #endregion
    }
}
