/*
 * Singleton WPF view model behind the SQL Server login page and its backup and restore tabs. The
 * UI binds to its properties and commands. The connect command checks the host, the authentication
 * mode and the credentials, then hands them to a SQLLogin object, which reports back through its
 * LoginSucceeded and LoginFailed events. getSQLInstances has to run before a connect, because it
 * is where SqlLgn is created, those events are wired to OnSuccessfulLogin and OnUnsuccessfulLogin,
 * and the instance combo box is filled. After a successful login the database lists and server
 * name are pushed into the SqlBackupViewModel and SqlRestoreViewModel singletons, and
 * SqlServerBackup decides whether the backup tab opens or the restore folder event is raised.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.ServerBackup.SQLServer
{
    public class SqlServerControlViewModel : BaseViewModels.BaseViewModel
    {
        #region MemberDeclaration
        /// <summary>
        /// Captured from SynchronizationContext.Current in both the connect command and
        /// getSQLInstances. Only the value held when SqlLgn is first built reaches the SQLLogin
        /// constructor.
        /// </summary>
        private System.Threading.SynchronizationContext uiContext;
        /// <summary>
        /// Built lazily once in getSQLInstances and reused afterwards, so its login events are
        /// subscribed only one time.
        /// </summary>
        private SQLLogin SqlLgn;
        private static SqlServerControlViewModel instance;
        #endregion

        #region Variables

        private bool _sqlServerBackup;
        private bool _sqlServerRestore;
        private bool isSqlBackupTabVisible;
        private bool isSqlRestoreTabVisible;
        private bool isSqlLoginPageVisible;
        private string _sqlServerHostAddress;
        private string sQLInstanceText;
        private ComboBoxItem _selectedSQLInstance;
        private ObservableCollection<ComboBoxItem> _SqlinstancecomboBoxitems;
        private string _username;
        private string _password;
        private bool _windowsAuthenticationChecked;
        private bool _sqlAuthenticationChecked;
        private bool isLoginNowButtonEnabled;
        private string sqlLoginErrorMessage;
        private bool isSqlLoginErrorMessageVisible;
        private bool isTabSwitchWhileloginin;
        private bool loginSuccess;
        #endregion

        #region Properties
        /// <summary>
        /// Lazily creates the one shared instance on first read. The constructor is private, so
        /// every caller gets the model through this property.
        /// </summary>
        public static SqlServerControlViewModel Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SqlServerControlViewModel();
                }

                return instance;
            }
        }

        private bool isSqlRestoreTabEnabled = true; 

        public bool IsSqlRestoreTabEnabled 
        { 
            get 
            { 
                return isSqlRestoreTabEnabled; 
            } 

            set 
            { 
                if (isSqlRestoreTabEnabled != value) 
                { 
                    isSqlRestoreTabEnabled = value; 

                    RaisePropertyChanged("IsSqlRestoreTabEnabled"); 
                } 
            } 
        }

        public bool SqlServerBackup
        {
            get
            {
                return _sqlServerBackup;
            }
            set
            {
                if (_sqlServerBackup != value)
                {
                    _sqlServerBackup = value;
                    // Clears the override cursor through the dispatcher so the change runs on the
                    // UI thread. The empty catch lets the property change still be raised if that
                    // call fails, for example when Application.Current is null.
                    try
                    {
                        Application.Current.Dispatcher.Invoke<Cursor>(() =>
                        {
                            Mouse.OverrideCursor = null;
                            return null;
                        });
                    }
                    catch
                    {
                        
                    }
                    RaisePropertyChanged("SqlServerBackup");
                }
            }
        }

        public bool SqlServerRestore
        {
            get
            {
                return _sqlServerRestore;
            }
            set
            {
                if (_sqlServerRestore != value)
                {
                    _sqlServerRestore = value;
                    RaisePropertyChanged("SqlServerRestore");
                }
            }
        }

        public bool IsSqlBackupTabVisible
        {
            get
            {
                return isSqlBackupTabVisible;
            }
            set
            {
                if (isSqlBackupTabVisible != value)
                {
                    isSqlBackupTabVisible = value;
                    RaisePropertyChanged("IsSqlBackupTabVisible");
                }
            }
        }

        public bool IsSqlRestoreTabVisible
        {
            get
            {
                return isSqlRestoreTabVisible;
            }
            set
            {
                if (isSqlRestoreTabVisible != value)
                {
                    isSqlRestoreTabVisible = value;
                    RaisePropertyChanged("IsSqlRestoreTabVisible");
                }
            }
        }

        public bool IsSqlLoginPageVisible
        {
            get
            {
                return isSqlLoginPageVisible;
            }
            set
            {
                if (isSqlLoginPageVisible != value)
                {
                    isSqlLoginPageVisible = value;
                    RaisePropertyChanged("IsSqlLoginPageVisible");
                }
            }
        }

        public string SqlServerHostAddress
        {
            get
            {
                return _sqlServerHostAddress;
            }
            set
            {
                if (_sqlServerHostAddress != value)
                {
                    _sqlServerHostAddress = value;
                    RaisePropertyChanged("SqlServerHostAddress");
                }
            }
        }

        public string SQLInstanceText
        {
            get
            {
                return sQLInstanceText;
            }

            set
            {
                // Null is ignored. Any accepted value is also copied into SqlServerHostAddress, so
                // a typed or selected instance name becomes the address the connect command
                // validates and sends.
                if (sQLInstanceText != value && value != null)
                {
                    sQLInstanceText = value;
                    SqlServerHostAddress = value;
                    RaisePropertyChanged("SQLInstanceText");
                }
            }
        }

        /// <summary>
        /// get set to SelectedSQLInstance property
        /// </summary>
        public ComboBoxItem SelectedSQLInstance
        {
            get
            {
                return _selectedSQLInstance;
            }
            set
            {
                try
                {
                    // Picking an item flows on to SQLInstanceText and then to
                    // SqlServerHostAddress. A null value is ignored, so clearing the combo box
                    // keeps the previous selection and address.
                    if (_selectedSQLInstance != value && value != null)
                    {
                        _selectedSQLInstance = value;
                        SQLInstanceText = (_selectedSQLInstance).item;
                        RaisePropertyChanged("SelectedSQLInstance");
                    }
                }
                catch
                {
                    
                }
            }
        }
        /// <summary>
        /// get set to SqlinstancecomboBoxitems property
        /// </summary>
        public ObservableCollection<ComboBoxItem> SqlinstancecomboBoxitems
        {
            get
            {
                return _SqlinstancecomboBoxitems;
            }
            set
            {
                try
                {
                    if (_SqlinstancecomboBoxitems != value)
                    {
                        _SqlinstancecomboBoxitems = value;
                        RaisePropertyChanged("SqlinstancecomboBoxitems");
                    }
                }
                catch
                {
                    
                }
            }
        }

        public string UserName
        {
            get
            {
                return _username;
            }
            set
            {
                if (_username != value)
                {
                    _username = value;
                    RaisePropertyChanged("UserName");
                }
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if (_password != value)
                {
                    _password = value;
                    RaisePropertyChanged("Password");
                }
            }
        }

        public bool WindowsAuthenticationChecked
        {
            get
            {
                return _windowsAuthenticationChecked;
            }
            set
            {
                if (_windowsAuthenticationChecked != value)
                {
                    _windowsAuthenticationChecked = value;
                    // Turning Windows authentication on blanks UserName and Password, while
                    // turning it off leaves them alone. This flag is not tied to
                    // SqlAuthenticationChecked here, so the view must keep the two in step.
                    if (value)
                    {
                        UserName = string.Empty;
                        Password = string.Empty;
                    }
                    RaisePropertyChanged("WindowsAuthenticationChecked");
                }
            }
        }

        public bool SqlAuthenticationChecked
        {
            get
            {
                return _sqlAuthenticationChecked;
            }
            set
            {
                if (_sqlAuthenticationChecked != value)
                {
                    _sqlAuthenticationChecked = value;
                    RaisePropertyChanged("SqlAuthenticationChecked");
                }
            }
        }

        public bool IsLoginNowButtonEnabled
        {
            get
            {
                return isLoginNowButtonEnabled;
            }
            set
            {
                if (isLoginNowButtonEnabled != value)
                {
                    isLoginNowButtonEnabled = value;
                    RaisePropertyChanged("IsLoginNowButtonEnabled");
                }
            }
        }

        public string SqlLoginErrorMessage
        {
            get
            {
                return sqlLoginErrorMessage;
            }
            set
            {
                // Raises the change even when the value is the same, unlike most setters in this
                // class.
                sqlLoginErrorMessage = value;
                RaisePropertyChanged("SqlLoginErrorMessage");
            }
        }
        public bool IsSqlLoginErrorMessageVisible
        {
            get
            {
                return isSqlLoginErrorMessageVisible;
            }
            set
            {
                isSqlLoginErrorMessageVisible = value;
                RaisePropertyChanged("IsSqlLoginErrorMessageVisible");
            }
        }

        /// <summary>
        /// Set to true when a connect starts and back to false on the empty-host check, the
        /// invalid-host check and a failed login. getSQLInstances reads it to decide whether to
        /// show the wait cursor, and then clears it.
        /// </summary>
        public bool IsTabSwitchWhileloginin
        {
            get
            {
                return isTabSwitchWhileloginin;
            }
            set
            {
                isTabSwitchWhileloginin = value;
                RaisePropertyChanged("IsTabSwitchWhileloginin");
            }
        }

        /// <summary>
        /// Raises no change notification. The tab commands read it to choose between showing a tab
        /// and falling back to the login page.
        /// </summary>
        public bool LoginSuccess
        {
            get
            {
                return loginSuccess;
            }
            set
            {
                loginSuccess = value;
           
            }
        }
        #endregion

        #region ICommand Properties
        /// <summary>
        /// Assigned once in the constructor. Every command here can always execute, the connect one
        /// through CanConnecttoSqlServer.
        /// </summary>
        public RelayCommand ConnecttoSqlServerCommand { get; set; }
        public RelayCommand OpenSqlBackupLoginPageCommand { get; set; }
        public RelayCommand OpenSqlRestoreLoginPageCommand { get; set; }
        public RelayCommand RefreshButtonCommand { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Sets the defaults: backup mode and Windows authentication. Setting
        /// WindowsAuthenticationChecked blanks the credentials a second time, and setting
        /// SqlServerBackup runs the cursor reset in that setter.
        /// </summary>
        private SqlServerControlViewModel()
        {
            IsLoginNowButtonEnabled = true;
            LoginSuccess = false;
            UserName = string.Empty;
            Password = string.Empty;
            SqlServerHostAddress = string.Empty;
            IsSqlLoginPageVisible = true;
            SqlServerBackup = true;
            WindowsAuthenticationChecked = true;
            IsSqlLoginErrorMessageVisible = false;
            SqlLoginErrorMessage = "";
            SqlinstancecomboBoxitems = new ObservableCollection<ComboBoxItem>();

            ConnecttoSqlServerCommand = new RelayCommand(o =>
            {
                ConnecttoSqlServerCommandExecute(o);
            }, o => CanConnecttoSqlServer(o));

            OpenSqlBackupLoginPageCommand = new RelayCommand(o =>
            {
                OpenSqlBackupLoginPageCommandExecute(o);
            }, o => (true));

            OpenSqlRestoreLoginPageCommand = new RelayCommand(o =>
            {
                OpenSqlRestoreLoginPageCommandExecute(o);
            }, o => (true));

            RefreshButtonCommand = new RelayCommand(o =>
            {
                RefreshButtonCommandExecute(o);
            }, o => (true));
        }
        #endregion

        #region Command Execution

        /// <summary>
        /// The command parameter must be the view's PasswordBox, since its Password is read
        /// straight from the control. Any other parameter makes the cast throw, which ends in the
        /// logged catch.
        /// </summary>
        private void ConnecttoSqlServerCommandExecute(object o)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                IsSqlLoginErrorMessageVisible = false;
                IsTabSwitchWhileloginin = true;
                uiContext = System.Threading.SynchronizationContext.Current;
                Password = ((System.Windows.Controls.PasswordBox)o).Password;
                // IsNullOrWhiteSpace alone covers both checks. An empty or blank host shows a
                // popup, clears the busy state and stops before any login.
                if ((string.IsNullOrEmpty(SqlServerHostAddress)) || (string.IsNullOrWhiteSpace(SqlServerHostAddress)))
                {
                    SqlLoginErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SQL_SRV_EMPTY");
                    Mouse.OverrideCursor = null;
                    IsTabSwitchWhileloginin = false;
                    BriveDorMessageBoxForm.Show(LocalizationUtility.GetLocalizedMessage("MSG_SQL_SRV_EMPTY"), PopupType.INFORMATION);
                    return;
                }
                // The first character must be a letter or digit. For example, "HOST\SQLEXPRESS"
                // passes, but ".\SQLEXPRESS" and "\SQLEXPRESS" are rejected with the
                // invalid-server popup.
                if (!Char.IsLetterOrDigit(SqlServerHostAddress[0]))
                {
                    SqlLoginErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SQL_SRV_INVALID");
                    Mouse.OverrideCursor = null;
                    IsTabSwitchWhileloginin = false;
                    BriveDorMessageBoxForm.Show(SqlLoginErrorMessage, PopupType.INFORMATION);
                    return;
                }
                // Credentials are checked only in SQL authentication mode. These failures show the
                // inline error text instead of a popup and return with IsTabSwitchWhileloginin
                // still true. With Windows authentication the empty UserName and Password strings
                // are passed on unchanged.
                if (SqlAuthenticationChecked)
                {
                    if (string.IsNullOrEmpty(UserName))
                    {
                        SqlLoginErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SQL_USR_EMPTY");
                        IsSqlLoginErrorMessageVisible = true;
                        Mouse.OverrideCursor = null;
                        return;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(Password))
                        {
                            SqlLoginErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_SQL_PSWD_EMPTY");
                            IsSqlLoginErrorMessageVisible = true;
                            Mouse.OverrideCursor = null;
                            return;
                        }
                    }
                }

                // Empties the checked-database list so the backup view begins the new connection
                // with nothing checked.
                SqlBackupViewModel.Instance._CheckedSqlDatabases.Clear();
               
                SqlLgn.setdata(UserName,Password,SqlServerHostAddress);
                // Stays disabled until OnSuccessfulLogin or OnUnsuccessfulLogin enables it again.
                IsLoginNowButtonEnabled = false;
                // The result comes back through the SQLLogin events. The two lines after this run
                // as soon as Sql_Login returns, so the host is copied into the backup and restore
                // view models whatever the events report.
                SqlLgn.Sql_Login();
                SqlBackupViewModel.Instance.OnlineLocalCloudDriveSelectionVM.SqlServerNameBackup = SqlServerHostAddress;
                SqlRestoreViewModel.Instance.ServerNameRestore = SqlServerHostAddress;
            }
            catch (Exception Ex)
            {
                // Logs every failure in this method, including the PasswordBox cast and a null
                // SqlLgn, to the UI trace.
                ObjUtil.Write_UITrace("Exception in ServerBackupViewModel.ConnecttoSqlServerCommandExecute()  " + Ex.Message.ToString());
            }
        }

        /// <summary>
        /// When logged in, shows only the backup tab; otherwise, shows only the login page. Either
        /// way, the all-checked state of the backup view is recalculated.
        /// </summary>
        private void OpenSqlBackupLoginPageCommandExecute(object o)
        {
            try
            {
                if (LoginSuccess)
                {
                    IsSqlBackupTabVisible = true;
                    IsSqlLoginPageVisible = false;
                    IsSqlRestoreTabVisible = false;
                }
                else
                {
                    IsSqlRestoreTabVisible = false;
                    IsSqlBackupTabVisible = false;
                    IsSqlLoginPageVisible = true;
                }

                SqlBackupViewModel.Instance.CheckIfAllChecked();
            }
            catch
            {
            }

        }

        /// <summary>
        /// When logged in, this leaves the tab flags as they are. It raises the restore folder
        /// event and clears the restore file and database fields. When not logged in, it shows only
        /// the login page.
        /// </summary>
        private void OpenSqlRestoreLoginPageCommandExecute(object o)
        {
            try
            {
                if (LoginSuccess)
                {
                    SqlRestoreViewModel.Instance.RaiseSqlSerVerBackupFolderevent();
                    SqlRestoreViewModel.Instance.SQLBackupDataFileName = string.Empty;
                    SqlRestoreViewModel.Instance.SQLBackupLogFileName = string.Empty;
                    SqlRestoreViewModel.Instance.SQLBackupFileName = string.Empty;
                    SqlRestoreViewModel.Instance.SQLRestoreDatabaseName = string.Empty;
                    SqlRestoreViewModel.Instance.SQLRestoreDataFileName = string.Empty;
                    SqlRestoreViewModel.Instance.SQLRestoreLogFileName = string.Empty;
                    SqlRestoreViewModel.Instance.IsSQLErrorLogButtonVisible = false;
                }
                else
                {
                    IsSqlBackupTabVisible = false;
                    IsSqlRestoreTabVisible = false;
                    IsSqlLoginPageVisible = true;
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Replaces the collection instead of clearing it, which raises SqlinstancecomboBoxitems
        /// changed. Starting from an empty collection also lets the count check in getSQLInstances
        /// add every instance again.
        /// </summary>
        private void RefreshButtonCommandExecute(object o)
        {
            try
            {
                SqlinstancecomboBoxitems = new ObservableCollection<ComboBoxItem>();
                getSQLInstances();
            }
            catch
            {
            }
        }
        #endregion

        #region CanCommand Execution

        private bool CanConnecttoSqlServer(object o)
        {
            return true;
        }

        #endregion
        /// <summary>
        /// Builds the backup-set name from the SQL_BKPSET constant, the host with each backslash
        /// turned into "##" in parentheses, and a suffix for the chosen target. For example, with
        /// host HOST\SQLEXPRESS and a local-only backup, the text is the constant followed by
        /// (HOST##SQLEXPRESS)[Local]. Express-only gives [Express], and any other case gives no
        /// suffix.
        /// </summary>
        private void CheckBackupSetisPresent()
        {
            try
            {
                if (SqlBackupViewModel.Instance.LocalBackupOnly == true)
                {
                    SqlBackupViewModel.Instance.LoadSQLBkpSetContent(String.Format("{0}({1})", Constants.SQL_BKPSET, Instance.SqlServerHostAddress.Replace(@"\", "##"), "") + "[Local]");
                }
                else if (SqlBackupViewModel.Instance.BrivedorExpressBackupOnly == true)
                {
                    SqlBackupViewModel.Instance.LoadSQLBkpSetContent(String.Format("{0}({1})",
                        Constants.SQL_BKPSET, Instance.SqlServerHostAddress.Replace(@"\", "##"), "") + "[Express]");
                }
                else
                {
                    SqlBackupViewModel.Instance.LoadSQLBkpSetContent(String.Format("{0}({1})",
                        Constants.SQL_BKPSET, SqlServerHostAddress.Replace(@"\", "##")));
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Handler for SqlLgn.LoginSucceeded. The cursor is reset through the dispatcher, so this
        /// works whichever thread raises the event.
        /// </summary>
        public void OnSuccessfulLogin()
        {
            try
            {
                Application.Current.Dispatcher.Invoke<Cursor>(() =>
                {
                    Mouse.OverrideCursor = null;
                    return null;
                });
                LoginSuccess = true;
                IsLoginNowButtonEnabled = true;
                // Databases are assigned before CheckIfAllChecked, so the all-checked state is
                // worked out on the new server's list.
                SqlBackupViewModel.Instance.Databases = SqlLgn.Databases;
                SqlBackupViewModel.Instance.CheckIfAllChecked();
                SqlBackupViewModel.Instance.SimpleDbList = SqlLgn.SimpleDbList;
                // SqlServerBackup picks what follows the login. Backup mode shows the backup tab
                // and loads the matching backup set. Restore mode resets every restore field,
                // gives DMPFiles a new empty collection and raises the folder event on the UI
                // thread, without changing the tab flags.
                if (SqlServerBackup)
                {
                    IsSqlBackupTabVisible = true;
                    IsSqlLoginPageVisible = false;
                    IsSqlRestoreTabVisible = false;
                    CheckBackupSetisPresent();
                }
                else
                {
                    SqlRestoreViewModel.Instance.SQLTempPath = string.Empty;
                    SqlRestoreViewModel.Instance.SQLBackupFileName = string.Empty;
                    SqlRestoreViewModel.Instance.SQLBackupDataFileName = string.Empty;
                    SqlRestoreViewModel.Instance.SQLBackupLogFileName = string.Empty;
                    SqlRestoreViewModel.Instance.SQLRestoreDatabaseName = string.Empty;
                    SqlRestoreViewModel.Instance.SQLRestoreDataFileName = string.Empty;
                    SqlRestoreViewModel.Instance.SQLRestoreLogFileName = string.Empty;
                    SqlRestoreViewModel.Instance.DMPFiles = new ObservableCollection<DmpFileDetails>();
                    Application.Current.Dispatcher.Invoke(() => {

                        SqlRestoreViewModel.Instance.RaiseSqlSerVerBackupFolderevent();
                    });
                    
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handler for SqlLgn.LoginFailed. It only clears the busy cursor, marks the login as
        /// failed, enables the button again and clears the in-progress flag. The visible page and
        /// the error text are left unchanged.
        /// </summary>
        public void OnUnsuccessfulLogin()
        {
            try
            {
                Application.Current.Dispatcher.Invoke<Cursor>(() =>
                {
                    Mouse.OverrideCursor = null;
                    return null;
                });
                LoginSuccess = false;
                IsLoginNowButtonEnabled = true;
                IsTabSwitchWhileloginin = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Shows the wait cursor only if a connect left IsTabSwitchWhileloginin set, then clears
        /// that flag. The first call creates SqlLgn with the current context and subscribes both
        /// login handlers.
        /// </summary>
        public void getSQLInstances()
        {
            try
            {
                if (IsTabSwitchWhileloginin)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        Mouse.OverrideCursor = Cursors.Wait;
                    });
                }
                IsTabSwitchWhileloginin = false;
                uiContext = System.Threading.SynchronizationContext.Current;
                if (SqlLgn == null)
                {
                    SqlLgn = new SQLLogin(uiContext);
                    SqlLgn.LoginSucceeded += OnSuccessfulLogin;
                    SqlLgn.LoginFailed += OnUnsuccessfulLogin;
                }
                // Each add runs on the UI thread, and only while the collection count differs from
                // SqlLgn.sqlinstances.Count. For example, with 3 instances and an empty collection
                // all 3 are added, but if it already holds 3, none are. The item is built inside
                // the loop, so each dispatcher call adds its own item.
                for (int i = 0; i < SqlLgn.sqlinstances.Count; i++)
                {
                    ComboBoxItem temp = new ComboBoxItem { item = SqlLgn.sqlinstances[i] };
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (SqlinstancecomboBoxitems.Count != SqlLgn.sqlinstances.Count)
                        {
                            SqlinstancecomboBoxitems.Add(temp);
                        }
                    });
                }
                // Clears the cursor whether or not a wait cursor was set above.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    Mouse.OverrideCursor = null;
                });
                // Selects the first instance. Host is also set directly, because the
                // SelectedSQLInstance setter ignores a repeated value and would not update the
                // address when the first item is already selected.
                if (SqlinstancecomboBoxitems.Count() > 0)
                {
                    SelectedSQLInstance = SqlinstancecomboBoxitems[0];
                    SqlServerHostAddress = SelectedSQLInstance.item;
                }

              

            }
            catch (Exception)
            {
            }
        }
    }
}
