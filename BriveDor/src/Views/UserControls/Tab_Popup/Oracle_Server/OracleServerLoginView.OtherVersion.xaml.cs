/*
 * Code-behind for an Oracle server login control that uses a login view model taken from a shared
 * controller instance as its data context. Tab and Shift+Tab are bound to commands that move focus
 * around a fixed loop of user name, password, host and login button. Any key in the three input
 * fields clears the view model's error message. On Return, the host text is copied into the view
 * model and its login command runs with the PasswordBox as parameter. Failures are caught and
 * written to a UI trace through the view model's utility object.
 */
using BriveDor.ViewModels.ServerBackup.Oracle_Server;
using IDUserControlLib.ViewModels.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BriveDor.Views.UserControls.Tab_Popup.Oracle_Server
{
    /// <summary>
    /// Interaction logic for OracleServerLoginView.xaml
    /// </summary>
    public partial class OracleServerLoginView : UserControl
    {
        /// <summary>
        /// Assigned in the constructor; every handler below dereferences it, including in its catch
        /// block.
        /// </summary>
        private OracleServerLoginWindowViewModel oracleServerLoginWindowViewModel = null;
        public OracleServerLoginView()
        {
            try
            {
                this.InitializeComponent();
                // Focus is requested only after InitializeComponent, which creates the named
                // controls.
                SetInitialFocus();
                oracleServerLoginWindowViewModel = OracleServerControlViewModel.GetInstance.OracleServerLoginWindowVM;
                this.DataContext = oracleServerLoginWindowViewModel;
                // Lets the view model empty the password box through an event rather than through
                // data binding.
                oracleServerLoginWindowViewModel.ClearPassword += OracleServerLoginView_ClearPassword;
                userNameTextBox.GotFocus += TextBox_GotFocus;
                KeyGesture tabKey = new KeyGesture(Key.Tab);
                // NotACommand is only a placeholder; the next line replaces it with the navigation
                // command, so Tab on this control runs NavigateControls instead of the default
                // focus movement.
                InputBinding tabKeyBinding = new InputBinding(ApplicationCommands.NotACommand, tabKey);
                tabKeyBinding.Command = new RelayCommand(NavigateControls);
                // Needs its own gesture because the plain Tab gesture matches only when no
                // modifier keys are held.
                KeyGesture tabBackwardKey = new KeyGesture(Key.Tab, ModifierKeys.Shift);
                InputBinding tabBackwardKeyBinding = new InputBinding(ApplicationCommands.NotACommand, tabBackwardKey);
                tabBackwardKeyBinding.Command = new RelayCommand(NavigateBackwardControls);
                this.InputBindings.Add(tabKeyBinding);
                this.InputBindings.Add(tabBackwardKeyBinding);
                // All three input fields share one handler, so a key press in any of them clears
                // the shown error.
                userNameTextBox.KeyDown += TextEntered;
                passwordBox.KeyDown += TextEntered;
                hostString.KeyDown += TextEntered;
            }
            catch (Exception)
            {
                oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.OracleServerLoginView");
            }
        }

        private void TextEntered(object sender, KeyEventArgs e)
        {
            try
            {
                // Failures here are swallowed without a trace entry.
                oracleServerLoginWindowViewModel.ErrorMessage = string.Empty;
            }
            catch (Exception)
            {

            }
        }

        private void NavigateControls(object obj)
        {
            try
            {
                // The move happens only while Tab is physically held down.
                if (Keyboard.IsKeyDown(Key.Tab))
                {
                    // Forward loop: user name, then password, then host, then button, then back to
                    // user name. If focus is on none of these, nothing moves.
                    if (userNameTextBox.IsKeyboardFocusWithin)
                    {
                        // Enabled first, as the host branch below does, since a disabled
                        // PasswordBox cannot take focus.
                        passwordBox.IsEnabled = true;
                        passwordBox.Focus();
                    }
                    else if (passwordBox.IsKeyboardFocusWithin)
                    {
                        // Enabled before focusing, because a disabled element cannot take keyboard
                        // focus.
                        hostString.IsEnabled = true;
                        Keyboard.Focus(hostString);
                    }
                    else if (hostString.IsKeyboardFocusWithin)
                    {
                        LoginOracleServerBtn.Focus();
                    }
                    else if (LoginOracleServerBtn.IsKeyboardFocusWithin)
                    {
                        userNameTextBox.Focus();
                    }
                }
            }
            catch (Exception)
            {
                this.oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.NavigateControls");
            }
        }

        private void NavigateBackwardControls(object obj)
        {
            try
            {
                // Either Shift key qualifies. Without a held Shift, the command does nothing.
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    // Reverse of the forward loop: user name goes to the button, the button to
                    // host, host to password, and password to user name.
                    if (userNameTextBox.IsKeyboardFocusWithin)
                    {
                        LoginOracleServerBtn.Focus();
                    }
                    else if (passwordBox.IsKeyboardFocusWithin)
                    {
                        userNameTextBox.Focus();
                    }
                    else if (hostString.IsKeyboardFocusWithin)
                    {
                        passwordBox.Focus();
                    }
                    else if (LoginOracleServerBtn.IsKeyboardFocusWithin)
                    {
                        hostString.Focus();
                    }
                }
            }
            catch (Exception)
            {
                this.oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.NavigateBackwardControls");
            }
        }

        private void SetInitialFocus()
        {
            try
            {
                userNameTextBox.Focus();
            }
            catch (Exception)
            {
                this.oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.SetInitialFocus");
            }
        }

        private void OracleServerLoginView_ClearPassword()
        {
            try
            {
                passwordBox.Clear();
            }
            catch (Exception)
            {
                this.oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.OracleServerLoginView_ClearPassword");
            }
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Only the user name box is wired to this handler. The cast guard makes any other
            // sender a no-op.
            TextBox textBoxx = sender as TextBox;
            if (textBoxx != null)
            {
                // Selecting all the text on focus means typing replaces the previous entry.
                textBoxx.SelectAll();
            }
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Runs on every key press before the focused control sees the key. The copied text
                // therefore excludes the character being typed, but it is complete by the time
                // Return arrives.
                oracleServerLoginWindowViewModel.OracleServerLoginHostAddress = hostString.Text;
                if (e.Key == Key.Return)
                {
                    // The PasswordBox itself is passed, so the command reads the password directly
                    // from the control.
                    oracleServerLoginWindowViewModel.LogintoOracleCommand.Execute(passwordBox);
                    // Marking the key handled stops Return from reaching the focused control, for
                    // example the login button.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
                oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.TextBox_PreviewKeyDown");
            }
        }
    }
}
