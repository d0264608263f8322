/*
 * Code-behind for the preferences window. It creates a PreferencesViewModel as DataContext and
 * closes the window when the view model raises either close event. The password flows both ways:
 * the static PasswordChangedEvent pushes a value into the PasswordBox, and PasswordChanged copies
 * the box's text into ProxyPassWord. The server-name box is limited to digits and periods by three
 * filters that work together on key presses, typed text and pastes. The port text is cut to five
 * characters, and a separate key filter limits the keys that port box accepts.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LorsaRel.ViewModels;
using System.Windows.Documents;
using LorsaRel.ViewModels.Utility;

namespace LorsaRel.Views
{
    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>
    public partial class Preferences : Window
    {
        /// <summary>
        /// Set by the boolean close notification just before the window closes, so code that opened
        /// the window can read it afterwards. It stays false when the window closes through the
        /// parameterless path.
        /// </summary>
        public bool _status;
        public Preferences()
        {
            InitializeComponent();
            // The event is static, so every Preferences instance subscribes to it. Each value the
            // view model raises is written into this window's PasswordBox through UpdatePassword.
            PreferencesViewModel.PasswordChangedEvent += UpdatePassword;
            var viewModel = new PreferencesViewModel();
            // Both events use the same handler name. Each binds to the overload that matches its
            // delegate type, and only the bool overload records _status.
            viewModel.PreferencesWindowCloseRecieved += Vm_PreferencesWindowCloseRecieved; 
            viewModel.CloseAppEvent += Vm_PreferencesWindowCloseRecieved;
            this.DataContext = viewModel;
            ServerName.PreviewTextInput += OnPreviewTextInput;
            ServerName.PreviewKeyDown += ServerName_PreviewKeyDown;
            DataObject.AddPastingHandler(ServerName, OnPaste);
            Porttxt.TextChanged += Porttxt_TextChanged;
        }

        /// <summary>
        /// Cuts the text to five characters, the length of the largest port number, and keeps the
        /// caret inside the new text. Example: pasting into 1234 gives 123456 with the caret at 6,
        /// which becomes 12345 with the caret at 5. Setting Text raises TextChanged again, but the
        /// length is then 5, so the nested call changes nothing.
        /// </summary>
        private void Porttxt_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var textbox = sender as TextBox;
                if (textbox.Text.Length > 5)
                {
                    var caretIndex = textbox.CaretIndex;
                    textbox.Text = textbox.Text.Substring(0, 5);
                    textbox.CaretIndex = caretIndex > 5 ? 5 : caretIndex;

                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Runs before text input. Editing and navigation keys pass, and so do digit, keypad digit,
        /// period and decimal keys; all other keys, including Space, are blocked here. Only e.Key
        /// is tested, so Shift+1 passes this check, but the resulting ! is then rejected by
        /// OnPreviewTextInput.
        /// </summary>
        private void ServerName_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            try
            {
                if (e.Key == System.Windows.Input.Key.Back ||e.Key == System.Windows.Input.Key.Delete || e.Key == System.Windows.Input.Key.Left || e.Key == System.Windows.Input.Key.Right|| e.Key == System.Windows.Input.Key.Tab)
                {
                    return;
                }
                if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.OemPeriod || e.Key == Key.Decimal)
                {
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Second filter, applied to the actual characters typed, so composed or shifted characters
        /// that the key check let through are still rejected.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            try
            {
                if (!IsTextAllowed(e.Text))
                {
                    e.Handled = true;
                }
            }
            catch { }
        }

        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            try
            {
                if (e.DataObject.GetDataPresent(DataFormats.Text))
                {
                    string text = (string)e.DataObject.GetData(DataFormats.Text);
                    if (!IsTextAllowed(text))
                    {
                        e.CancelCommand();
                    }
                }
                else
                {
                    e.CancelCommand();
                }
            }
            catch { }
        }

        /// <summary>
        /// An empty string passes because All is true for no characters. char.IsDigit accepts any
        /// Unicode decimal digit, not just 0 to 9.
        /// </summary>
        private bool IsTextAllowed(string text)
        {
            return text.All(c => char.IsDigit(c) || c == '.');
        }

        private void UpdatePassword (string password)
        {
            UserPassword.Password = password;
        }

        private void ProxySettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(this);
        }

        private void Vm_PreferencesWindowCloseRecieved()
        {
            this.Close();
        }

        private void Vm_PreferencesWindowCloseRecieved(bool status)
        {
            this._status = status;
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
                
        /// <summary>
        /// Moves the caret to the end of the box when that command can run, then copies the current
        /// password into the view model's ProxyPassWord. If DataContext is null, neither step
        /// happens.
        /// </summary>
        private void UserPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                var viewModel = this.DataContext;
                var passwordBox = sender as PasswordBox;
                
                if (viewModel != null)
                {
                    if (EditingCommands.MoveToLineEnd.CanExecute(null, passwordBox))
                    {
                        EditingCommands.MoveToLineEnd.Execute(null, passwordBox);
                    }
                    (viewModel as PreferencesViewModel).ProxyPassWord = passwordBox.Password;
                }

            }catch(Exception)
            {

            }
        }

        /// <summary>
        /// Lets through digits from either key row, Backspace, Delete, Left, Right, Ctrl+V and
        /// Ctrl+A; every other key is blocked. Only e.Key is checked, so Shift with a digit key
        /// still passes.
        /// </summary>
        private void PORT_TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key >= Key.D0 && e.Key <= Key.D9 ||
                  (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) ||
                  e.Key == Key.Back || e.Key == Key.Delete ||
                   ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && (e.Key == Key.V)) ||
                   ((Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) && (e.Key == Key.A)) ||
                   e.Key == Key.Left ||
                   e.Key == Key.Right
                    )
                {
                    e.Handled = false;
                }
                else
                {
                    // Keys pressed with Alt arrive as Key.System, so letting them through keeps
                    // Alt shortcuts such as Alt+F4 working.
                    if (e.Key == Key.System)
                    {
                        e.Handled = false;
                    }
                    else
                        e.Handled = true;
                }
            }
            catch (Exception)
            {

            }
        }

    }
}
