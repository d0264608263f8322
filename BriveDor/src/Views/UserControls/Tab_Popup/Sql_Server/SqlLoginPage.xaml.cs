/*
 * Code-behind for the SQL Server login view, bound to the shared SqlServerControlViewModel
 * instance. On load it sizes the password box from the username box and starts a separate thread
 * that calls getSQLInstances on the view model; size changes repeat the width step. Pressing
 * Return runs the view model's connect command. Opening the instance drop-down saves and clears
 * the instance text, and closing it puts the saved text back if nothing was picked, so the two
 * handlers work as a pair.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BriveDor.ViewModels.ServerBackup.SQLServer;

namespace BriveDor.Views.UserControls.Tab_Popup.Sql_Server
{
    /// <summary>
    /// Interaction logic for SqlLoginPage.xaml
    /// </summary>
    public partial class SqlLoginPage : UserControl
    {
        SqlServerControlViewModel sqlServerControlViewModel;
        /// <summary>
        /// Instance text saved by ComboBox_DropDownOpened and read back by ComboBox_DropDownClosed.
        /// </summary>
        string temp;

        /// <summary>
        /// Constructor
        /// </summary>
        public SqlLoginPage()
        {
            InitializeComponent();
            sqlServerControlViewModel = SqlServerControlViewModel.Instance;
            this.DataContext = sqlServerControlViewModel;
            this.Focusable = true;
            // Focus goes to the control once it has loaded, so Window_PreviewKeyDown gets the
            // Return key without a click first.
            this.Loaded += (s, e) => Keyboard.Focus(this);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                double parentWidth = UsernameBox.ActualWidth;
                // One pixel narrower than the username box's rendered width, e.g. 200 gives 199.
                passwordBox.Width = parentWidth - 1;

                (new Thread(() =>
                {
                    // Runs on a new thread, so OnLoaded returns without waiting for the instance
                    // list.
                    this.sqlServerControlViewModel.getSQLInstances();
                })).Start();
            }
            catch
            { }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double parentWidth = UsernameBox.ActualWidth;
                passwordBox.Width = parentWidth - 1;
            }
            catch
            { }
        }

        private void WindowAuthRadio_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                passwordBox.Password = string.Empty;
            }
            catch
            { }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The command receives the PasswordBox control itself rather than its text.
                this.sqlServerControlViewModel.ConnecttoSqlServerCommand.Execute(this.passwordBox);
            }
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            temp = this.sqlServerControlViewModel.SQLInstanceText;
            this.sqlServerControlViewModel.SQLInstanceText = string.Empty;
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Only an empty text, meaning no choice was made, brings back the saved value; a
            // picked instance is kept.
            if (this.sqlServerControlViewModel.SQLInstanceText == string.Empty)
            {
                this.sqlServerControlViewModel.SQLInstanceText = temp;
            }
        }
    }
}
