/*
 * Code-behind for a login user control bound to the shared view model singleton. The constructor
 * wires everything up: it sets the data context, listens for password pushes from the view model,
 * and takes over Tab so focus cycles through the fields. Enter starts the login, and the reset
 * button opens a context menu whose commands reach the same view model. Layout handlers keep the
 * password box as wide as the username box.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;
using BriveDor.ViewModels.ServerBackup.VMWare;

namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    /// <summary>
    /// Login page
    /// </summary>
    public partial class VMWareLoginPage : UserControl
    {
        private VMWareViewModel vmwareViewModel;
        public VMWareLoginPage()
        {
            InitializeComponent();
            vmwareViewModel = VMWareViewModel.Instance;
            this.DataContext = vmwareViewModel;
            // The view model raises this event with a password string, and the handler copies it
            // into passwordBox. PasswordBox.Password is not a dependency property, so it cannot be
            // data-bound.
            vmwareViewModel.UpdateVMWarePassword += new BriveDor.ViewModels.ServerBackup.VMWare.VMWareViewModel.UpdateVMWarePasswordHandler(SBViewModel_UpdateVMWarePassword);
            vmwareViewModel.VMWareLoginSelectionchanged();
            KeyGesture tabKey = new KeyGesture(Key.Tab);
            // NotACommand is only a placeholder. The next line replaces it with a RelayCommand, so
            // Tab anywhere in this control runs NavigateControls instead of the default tab order.
            InputBinding pageUp = new InputBinding(ApplicationCommands.NotACommand, tabKey);
            pageUp.Command = new IDUserControlLib.ViewModels.Commands.RelayCommand(NavigateControls);
            this.InputBindings.Add(pageUp);
            this.Focusable = true;
            // Focusing the control itself on load lets its InputBindings receive Tab before any
            // field has focus.
            this.Loaded += (s, e) =>
            {
                Keyboard.Focus(this);
            };
        }
        private void NavigateControls(object obj)
        {
            try
            {
                if (Keyboard.IsKeyDown(Key.Tab))
                {
                    // Focus cycles through address, port, username, password, login button, then
                    // back to address. If focus is on none of these, nothing moves.
                    if (IPadddressTextbox.IsKeyboardFocusWithin)
                    {
                        PortTextbox.Focus();
                    }
                    else if (PortTextbox.IsKeyboardFocusWithin)
                    {
                        UsernameBox.Focus();
                    }
                    else if (UsernameBox.IsKeyboardFocusWithin)
                    {
                        passwordBox.Focus();
                    }
                    else if (passwordBox.IsKeyboardFocusWithin)
                    {
                        LoginButton.Focus();
                    }
                    else if (LoginButton.IsKeyboardFocusWithin)
                    {
                        IPadddressTextbox.Focus();
                    }
                }
            }
            catch (Exception) { }
        }
        #region Event
        private void SBViewModel_UpdateVMWarePassword(string val)
        {
            passwordBox.Password = val;
        }
        #endregion
        /// <summary>
        /// Validate port numbers
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits, and Handled = true drops that input. For
            // example, "7" is typed, but "a" or "-" is rejected.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Auto adjust password field width, depending on username width
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth is only meaningful after layout, which is why this runs on Loaded rather
            // than in the constructor.
            var widt = UsernameBox.ActualWidth;
            passwordBox.Width = widt;
            this.Focusable = true;
        }
        /// <summary>
        /// if width of username is changed, update password width also
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var widt = UsernameBox.ActualWidth;
            passwordBox.Width = widt;
        }
        //if RESET is right clicked or left clicked. then open context menu
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A left click also opens the menu, which otherwise opens only on right click.
            ResetButton.ContextMenu.IsOpen = true;
        }
        //small hack to bind  VMWareResetLoginDetailsCommand command binding in event level.
        private void Contxtmnu_Opened(object sender, RoutedEventArgs e)
        {
            // A context menu sits outside the control's visual tree and does not inherit its
            // DataContext. Copying it here lets the menu's command bindings resolve.
            try
            {
                (sender as ContextMenu).DataContext = (VMWareViewModel)this.DataContext;
            }
            catch { }
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The PasswordBox itself is passed so the view model can read the password
                // directly.
                vmwareViewModel.LogintoELXiCommandExecute(passwordBox);
            }
        }
        /// <summary>
        /// Reset to login page on mouse click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview handler runs before the button's Click, executing the reset command with
            // a null parameter.
            vmwareViewModel.VMWareResetLoginDetailsCommand.Execute(null);
        }
    }
}
