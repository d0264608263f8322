/*
 * Code-behind for a SQL Server login control whose bindings use a shared view model. On load and
 * on resize, the password box is sized one unit narrower than the username box. Loading also
 * starts a background thread that fetches SQL instances. Enter runs the connect command, and
 * Windows-auth clicks clear the password. The instance combo text is blanked while its dropdown is
 * open and restored if still empty on close.
 */
#region Using Directives

using BriveDor.ViewModels.ServerBackup.SQLServer;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

#endregion

namespace BriveDor.Views.UserControls.Tab_Popup.Sql_Server
{
    public partial class SqlLoginPage : UserControl
    {
        #region ViewModel

        SqlServerControlViewModel sqlServerControlViewModel;

        #endregion

        public SqlLoginPage()
        {
            this.InitializeComponent();
            // Taken from the static Instance property rather than created here, and also used as
            // DataContext so bindings resolve against it.
            this.sqlServerControlViewModel = SqlServerControlViewModel.Instance;
            this.DataContext = sqlServerControlViewModel;

            this.Focusable = true;
            this.Loaded += (s, e) => {
                // Gives the control keyboard focus so key presses reach it without a click first.
                Keyboard.Focus(this);
            };
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                double textBoxWidth = UsernameBox.ActualWidth;
                // For example, a username box 200 wide gives a password box 199 wide.
                this.passwordBox.Width = textBoxWidth - 1;

                // Runs the lookup off the UI thread so loading does not block.
                Thread thread = new Thread(() =>
                {
                    sqlServerControlViewModel.getSQLInstances();
                });
                thread.Start();
            }
            catch 
            { }
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                double textBoxWidth = UsernameBox.ActualWidth;
                this.passwordBox.Width = textBoxWidth - 1;
            }
            catch
            { }
        }

        private void WindowAuthRadio_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.passwordBox.Password = string.Empty;
            }
            catch
            { }
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The password box itself is the command parameter, not its text.
                sqlServerControlViewModel.ConnecttoSqlServerCommand.Execute(this.passwordBox);
            }
        }

        private string temp;
        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            temp = sqlServerControlViewModel.SQLInstanceText;
            sqlServerControlViewModel.SQLInstanceText = string.Empty;
        }

        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if(sqlServerControlViewModel.SQLInstanceText == string.Empty)
            {
                // Restores the text saved on open when nothing set new text meanwhile.
                sqlServerControlViewModel.SQLInstanceText = temp;
            }            
        }        
    }
}
