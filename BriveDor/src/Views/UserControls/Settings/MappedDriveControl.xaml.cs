/*
 * Keeps the password in the UserPassword control and the SettingsViewModel in step.
 * SendPasswordToViewModel copies the password into the view model on each password change, on the
 * verify button click and on Enter. AutoLogin_PasswordChanged copies vm.password back into the
 * box. The view model's FocusUserName and FocusPassword requests move keyboard focus to the
 * matching input.
 */
using BriveDor.ViewModels.Settings;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BriveDor.Views.UserControls.Settings
{
    /// <summary>
    /// Interaction logic for MappedDriveControl.xaml
    /// </summary>
    public partial class MappedDriveControl : UserControl
    {
        SettingsViewModel vm;

        public MappedDriveControl()
        {
            InitializeComponent();
            // The verify button also pushes the current password into the view model when it is
            // clicked.
            VerifyConnectionButton.Click += VerifyConnectionButton_Click;
        }

        /// <summary>
        /// VerifyConnection_Button_Click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void VerifyConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            SendPasswordToViewModel();
        }
        
        private void UserPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SendPasswordToViewModel();
        }

        public void SendPasswordToViewModel()
        {
            // The caret is moved to the end of the password input before the value is read.
            if (EditingCommands.MoveToLineEnd.CanExecute(null, UserPassword))
            {
                EditingCommands.MoveToLineEnd.Execute(null, UserPassword);
            }

            vm = (SettingsViewModel)this.DataContext;

            // These subscriptions are added on every call to this method, not once.
            vm.FocusUserName += Focus_UserName;
            vm.FocusPassword += Focus_Password;

            vm.password = UserPassword.Password.ToString();
            // Both the password field and the Password property receive the same value.
            vm.Password = UserPassword.Password.ToString();
        }

        /// <summary>
        /// Focus_UserName
        /// </summary>
        private void Focus_UserName()
        {
            try
            {
                // Dispatcher.Invoke runs the focus change on the UI thread and waits for it to
                // finish; any exception is swallowed.
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    UserName.Focus();
                }));
            }
            catch { }
        }

        /// <summary>
        /// Focus_Password
        /// </summary>
        private void Focus_Password()
        {
            try
            {
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    UserPassword.Focus();
                }));
            }
            catch { }
        }

        /// <summary>
        /// autoLogin_PasswordChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AutoLogin_PasswordChanged(object sender, TextChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
                vm = (SettingsViewModel)this.DataContext;
                // Assigning Password raises UserPassword_PasswordChanged, which writes the same
                // value back to the view model.
                UserPassword.Password = vm.password;
                if (EditingCommands.MoveToLineEnd.CanExecute(null, UserPassword))
                {
                    EditingCommands.MoveToLineEnd.Execute(null, UserPassword);
                }
            }
        }

        /// <summary>
        /// Password box Key down event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // On Enter, the current password is pushed to the view model before HandleKeyDown
            // runs, and the key is marked handled.
            if (e.Key == Key.Enter)
            {
                vm = (SettingsViewModel)this.DataContext;
                SendPasswordToViewModel();
                vm.HandleKeyDown();
                e.Handled = true;
            }
        }
    }
}
