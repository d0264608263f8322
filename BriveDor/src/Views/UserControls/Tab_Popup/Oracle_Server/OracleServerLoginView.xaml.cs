/*
 * Runs the Oracle server login form, made of user name, password and host string fields plus a
 * login button, bound to OracleServerLoginWindowVM from the control singleton. Key bindings for
 * Tab and Shift+Tab move focus around the four controls in a fixed ring. Any key pressed in a
 * field clears the view model's error message, and the password box is cleared when the view model
 * raises ClearPassword. Pressing Return copies the host text into the view model and runs the
 * login command with the password box as its parameter.
 */
using IDUserControlLib.ViewModels.Commands;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BriveDor.ViewModels.ServerBackup.Oracle_Server;
using System.Windows.Threading;

namespace BriveDor.Views.UserControls.Tab_Popup.Oracle_Server
{
    /// <summary>
    /// Interaction logic for OracleServerLoginView.xaml
    /// </summary>
    public partial class OracleServerLoginView
    {
        OracleServerLoginWindowViewModel oracleServerLoginWindowViewModel;
        
        public OracleServerLoginView()
        {
            try
            {
                InitializeComponent();
                SetInitialFocus();
                oracleServerLoginWindowViewModel = OracleServerControlViewModel.GetInstance.OracleServerLoginWindowVM;
                DataContext = oracleServerLoginWindowViewModel;
                oracleServerLoginWindowViewModel.ClearPassword += OracleServerLoginView_ClearPassword;
                userNameTextBox.GotFocus += new System.Windows.RoutedEventHandler(TextBox_GotFocus);
                // Binding Tab and Shift+Tab on the control lets these commands decide where focus
                // goes. A gesture with no modifier does not match Shift+Tab, so each key
                // combination reaches only its own command.
                var modalPropGesture = new KeyGesture(Key.Tab);
                var modalGeasture = new InputBinding(ApplicationCommands.NotACommand, modalPropGesture);
                modalGeasture.Command = new RelayCommand(NavigateControls);
                var modalPropGesturePre = new KeyGesture(Key.Tab, ModifierKeys.Shift);
                var modalGeasturePre = new InputBinding(ApplicationCommands.NotACommand, modalPropGesturePre);
                modalGeasturePre.Command = new RelayCommand(NavigateBackwardControls);
                InputBindings.Add(modalGeasture);
                InputBindings.Add(modalGeasturePre);
                // Any key in the three fields clears ErrorMessage, so an old login error
                // disappears as soon as the user edits.
                userNameTextBox.KeyDown += new KeyEventHandler(TextEntered);
                passwordBox.KeyDown += new KeyEventHandler(TextEntered);
                hostString.KeyDown += new KeyEventHandler(TextEntered);
            }
            catch (Exception ex)
            {
                oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.OracleServerLoginView");
            }
        }

        private void TextEntered(object sender, KeyEventArgs e)
        {
            try
            {
                oracleServerLoginWindowViewModel.ErrorMessage = string.Empty;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Moves focus forward through the ring: user name, password, host string, login button,
        /// then back to user name. If focus is on none of them, nothing moves. The password and
        /// host fields are enabled first, because a disabled element cannot take focus.
        /// </summary>
        private void NavigateControls(object obj)
        {
            try
            {
                if (Keyboard.IsKeyDown(Key.Tab))
                {
                    if (userNameTextBox.IsKeyboardFocusWithin)
                    {
                        passwordBox.IsEnabled = true;
                        passwordBox.Focus();
                    }
                    else if (passwordBox.IsKeyboardFocusWithin)
                    {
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
            catch (Exception ex)
            {
                oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.NavigateControls");
            }
        }

        /// <summary>
        /// Reverses NavigateControls: user name goes to the login button, password to user name,
        /// host to password, and the button to host. It acts only while a Shift key is held.
        /// </summary>
        private void NavigateBackwardControls(object obj)
        {
            try
            {
                if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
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
            catch (Exception ex)
            {
                oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.NavigateBackwardControls");
            }
        }

        private void SetInitialFocus()
        {
            try
            {
                userNameTextBox.Focus();
            }
            catch (Exception ex)
            {
                oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.SetInitialFocus");
            }
        }

        private void OracleServerLoginView_ClearPassword()
        {
            try
            {
                passwordBox.Clear();
            }
            catch (Exception ex)
            {
                oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.OracleServerLoginView_ClearPassword");
            }
            
        }

        /// <summary>
        /// Selecting all text on focus lets typing replace the previous user name instead of adding
        /// to it.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            textBox?.SelectAll();
        }

        /// <summary>
        /// The host text is copied on every key, but PreviewKeyDown runs before that key's text is
        /// inserted. Typing "db1" therefore leaves "db" in the view model until the next key;
        /// pressing Return then copies the full "db1" before the login command runs.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                oracleServerLoginWindowViewModel.OracleServerLoginHostAddress = hostString.Text;
                if (e.Key == Key.Return)
                {
                    // The PasswordBox itself is passed as the command parameter. Setting Handled
                    // stops Return from also reaching the focused control.
                    oracleServerLoginWindowViewModel.LogintoOracleCommand.Execute(passwordBox);
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                oracleServerLoginWindowViewModel.ObjUtil.Write_UITrace("Error in OracleServerLoginView.TextBox_PreviewKeyDown");
            }
        }
    }
}
