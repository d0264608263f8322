/*
 * Connects a PasswordBox to the settings view model for a network share. The typed password is
 * pushed to the view model when it changes, when the verify button is clicked and on Enter, and
 * Enter then also runs the verify command. The view model can ask this control to focus the user
 * name or password field. It can also ask it to clear the password box through
 * ClearPasswordRequested, whose subscription follows DataContext changes.
 */
using BriveDor.ViewModels.Settings;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace BriveDor.Views.UserControls.Settings
{ 
    public partial class SharePathControl : UserControl
    {
        SettingsViewModel vm;
        public SharePathControl()
        {
            InitializeComponent();
            VerifyConnectionButton.Click += VerifyConnectionButton_Click;
            this.DataContextChanged += SharePathControl_DataContextChanged;
        }


        private void VerifyConnectionButton_Click(object sender, RoutedEventArgs e)
        {
            SendPasswordToViewModel();
            e.Handled=true;
        }

        private void UserPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            SendPasswordToViewModel();
            e.Handled = true;
        }

        public void SendPasswordToViewModel()
        {    
            if (EditingCommands.MoveToLineEnd.CanExecute(null, UserPassword))
                EditingCommands.MoveToLineEnd.Execute(null, UserPassword);
            // Expects the DataContext to be a SettingsViewModel, since the cast throws on any
            // other non-null object; each call also subscribes both focus handlers to it.
            vm = (SettingsViewModel)DataContext;
            vm.FocusNetworkUserName += Focus_UserName;
            vm.FocusNetworkPassword += Focus_Password; 
            vm.networkpassword = UserPassword.Password.ToString();
            vm.NetworkPassword= UserPassword.Password.ToString();
        }

        void Focus_UserName()
        {
            try { 
                // Invoke runs the focus change on the UI thread and waits for it, whichever thread
                // raised the request; any exception is swallowed.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!UserName.IsFocused)
                    {
                        UserName.Focus();
                    }
                });
            }
            catch { }
        }

        void Focus_Password()
        {
            try { 
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (!UserPassword.IsFocused)
                    {
                        UserPassword.Focus();                        
                    }
                });
            }
            catch { }
        }

        /// <summary>
        /// Copies the view model's stored password into the box and puts the caret at the end; with
        /// no DataContext only the event is marked handled.
        /// </summary>
        private void AutoLogin_PasswordChanged(object sender, TextChangedEventArgs e)
        {
            if (this.DataContext != null)
            {
              vm = (SettingsViewModel)DataContext;
              UserPassword.Password = vm.networkpassword;
              if (EditingCommands.MoveToLineEnd.CanExecute(null, UserPassword))
                 EditingCommands.MoveToLineEnd.Execute(null, UserPassword);
            }
            e.Handled = true; 
        }

        private void UserPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // The password is pushed before the command runs, so verification uses what is
            // currently typed.
            if(e.Key == Key.Enter)
            {
                vm = (SettingsViewModel)DataContext;
                SendPasswordToViewModel();
                vm.NetworkVerifyConnectionCommandExecute(null);
                e.Handled = true;
            }
        }

        private void SharePathControl_DataContextChanged(object sender,
           DependencyPropertyChangedEventArgs e)
        {
            // Unhooks the old view model before hooking the new one, so only the current
            // DataContext can clear the box.
            var oldVm = e.OldValue as SettingsViewModel;
            if (oldVm != null)
                oldVm.ClearPasswordRequested -= OnClearPasswordRequested;

            var newVm = e.NewValue as SettingsViewModel;
            if (newVm != null)
                newVm.ClearPasswordRequested += OnClearPasswordRequested;
        }

        private void OnClearPasswordRequested(object sender, System.EventArgs e)
        {
            UserPassword.Password = string.Empty;
        }
    }
}
