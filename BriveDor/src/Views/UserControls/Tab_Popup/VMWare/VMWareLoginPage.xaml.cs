/*
 * Code-behind for the VMware login form, bound to the VMWareViewModel singleton. The view model
 * pushes passwords into the PasswordBox through the UpdateVMWarePassword event, because this code
 * sets the box's Password directly. Tab is bound to a command that cycles focus through the
 * address, port, username, password and login button. Return calls the login method with the
 * PasswordBox itself as the argument. The password box is resized to match the username box when
 * the form loads and whenever its size changes.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    using BriveDor.ViewModels.ServerBackup.VMWare;
    using BriveDor.Views.CustomControls;
    using IDUserControlLib.ViewModels.Commands;
    using System;
    using System.Net.Sockets;
    using System.Text.RegularExpressions;
    using System.Timers;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for VMWareLoginPage.xaml
    /// </summary>
    public partial class VMWareLoginPage : UserControl
    {
        private VMWareViewModel vmwareViewModel;

        public VMWareLoginPage()
        {
            this.InitializeComponent();
            this.vmwareViewModel = VMWareViewModel.Instance;
            DataContext = this.vmwareViewModel;
            this.vmwareViewModel.UpdateVMWarePassword += this.SBViewModel_UpdateVMWarePassword;
            // Runs after the password handler is attached, so any password the view model raises
            // through that event during this call reaches the box.
            this.vmwareViewModel.VMWareLoginSelectionchanged();

            // navigate using tab
            KeyGesture tab = new KeyGesture(Key.Tab);
            // NotACommand is only a placeholder; the next line replaces it with the RelayCommand.
            InputBinding inputBinding = new InputBinding(ApplicationCommands.NotACommand, tab);
            inputBinding.Command = new RelayCommand(this.NavigateControls);
            this.InputBindings.Add(inputBinding);
            // The control must be focusable so that the Keyboard.Focus call in Loaded can give it
            // focus and the Tab binding can receive keys.
            this.Focusable = true;
            this.Loaded += (s, e) =>
            {
                Keyboard.Focus(this);
            };
        }

        private void NavigateControls(object obj)
        {
            try
            {
                // If focus is outside all five controls, nothing moves.
                if (Keyboard.IsKeyDown(Key.Tab))
                {
                    // IPAdressTextbox -> PortTextbox -> UsernameBox -> passwordbox -> LoginButton -> ip
                    if (IPadddressTextbox.IsKeyboardFocusWithin)
                    {
                        this.PortTextbox.Focus();
                    }
                    else if (PortTextbox.IsKeyboardFocusWithin)
                    {
                        this.UsernameBox.Focus();
                    }
                    else if (UsernameBox.IsKeyboardFocusWithin)
                    {
                        this.passwordBox.Focus();
                    }
                    else if (passwordBox.IsKeyboardFocusWithin)
                    {
                        this.LoginButton.Focus();
                    }
                    else if (LoginButton.IsKeyboardFocusWithin)
                    {
                        this.IPadddressTextbox.Focus();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void SBViewModel_UpdateVMWarePassword(string val)
        {
            this.passwordBox.Password = val;
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Blocks typed input that contains any character outside 0-9; for example, "443"
            // passes, while "8a" or "-" is rejected.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Copying the username box's rendered width makes both fields line up; OnSizeChanged
            // repeats this after layout changes.
            var originalWidth = this.UsernameBox.ActualWidth;
            this.passwordBox.Width = originalWidth;
            this.Focusable = true;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var originalWidth = this.UsernameBox.ActualWidth;
            this.passwordBox.Width = originalWidth;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Opens the reset button's context menu on a normal click instead of needing a
            // right-click.
            this.ResetButton.ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// A ContextMenu opens in its own visual tree and doesn't inherit the page's DataContext,
        /// so the view model is assigned to it here.
        /// </summary>
        private void Contxtmnu_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                (sender as ContextMenu).DataContext = (VMWareViewModel)this.DataContext;
            }
            catch
            {
            }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                this.vmwareViewModel.LogintoELXiCommandExecute(this.passwordBox);
            }
        }

        /// <summary>
        /// Runs on the preview mouse-down, so the reset happens before the button's own click
        /// handling.
        /// </summary>
        private void Button_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.vmwareViewModel.VMWareResetLoginDetailsCommand.Execute(null);
        }
    }
}
