using System;
using System.Linq;
using System.Threading.Tasks;
using BriveDor.ViewModels.BaseViewModels;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;
using System.Windows.Input;
using System.Windows.Controls;

namespace BriveDor.ViewModels.ServerBackup.Oracle_Server
{
    /// <summary>
    /// Oracle server login window viewmodel to get Oracle server credentials and validate.
    /// </summary>
    public class OracleServerLoginWindowViewModel : BaseViewModel
    {
        #region Declaration
        public UserControl OracleServerView;
        System.Threading.SynchronizationContext uiContext;
        private bool _isLoginViewVisible;
        private string errorMessage;

        OracleLib.oraclass objOraClass;

        private bool isLoginButtonEnabled;
        private string oracleServerLoginUserName;
        private string _oraclepassword;

        private string oracleServerLoginHostAddress;
        #endregion
        #region properties

        public event Action ClearPassword;

        public RelayCommand LogintoOracleCommand { get; set; }

        /// <summary>
        /// Property for holding the value of _isLoginViewVisible (private variable).Will enable/disable the get credentials view.
        /// This will be hided when login is validated.
        /// </summary>
        public bool IsLoginViewVisible
        {
            get
            {
                return _isLoginViewVisible; 
            }
            set
            {
                _isLoginViewVisible = value;
                RaisePropertyChanged("IsLoginViewVisible");
            }
        }

        /// <summary>
        /// Property for holding the error message
        /// </summary>
        public string ErrorMessage
        {
            get
            {
                return this.errorMessage;
            }

            set
            {
                SetProperty(ref this.errorMessage, value, "ErrorMessage");
            }
        }

        public bool IsOracleServerRestore { get; set; }

        public OracleLib.oraclass OracleInstance
        {
            get
            {
                return objOraClass;
            }
        }

        /// <summary>
        /// Whether the login button is enabled.
        /// </summary>
        public bool IsLoginButtonEnabled
        {
            get
            {
                return isLoginButtonEnabled;
            }
            set
            {
                isLoginButtonEnabled = value;
            }
        }
        public string OracleServerLoginUserName
        {
            get
            {
                return this.oracleServerLoginUserName;
            }
            set
            {
                this.oracleServerLoginUserName = value;
                RaisePropertyChanged("OracleServerLoginUserName");
            }
        }

        public string OraclePassword
        {
            get
            {
                return _oraclepassword;
            }
            set
            {
                if (_oraclepassword != value)
                {
                    _oraclepassword = value;
                    RaisePropertyChanged("OraclePassword");
                }
            }
        }

        public string OracleServerLoginHostAddress
        {
            get
            {
                return oracleServerLoginHostAddress;
            }
            set
            {
                if (oracleServerLoginHostAddress != value)
                {
                    oracleServerLoginHostAddress = value;
                    RaisePropertyChanged("OracleServerLoginHostAddress");
                }
            }
        }

        /// <summary>
        /// To get the login is success or not
        /// </summary>
        public bool IsLoginSuccess { get; set; }

        public OracleServerViewModel OracleServerBackupVM { get; set; }

        public OracleServerRestoreViewModel OracleServerRestoreVM { get; set; }

        #endregion

        #region Constructor
        /// <summary>
        /// Login window viewmodel constructor
        /// </summary>
        public OracleServerLoginWindowViewModel(OracleServerViewModel oracleServerVM, OracleServerRestoreViewModel oracleServerRestoreVM)
        {
            InitializeLoginViewModel();
            OracleServerBackupVM = oracleServerVM;
            OracleServerRestoreVM = oracleServerRestoreVM;
            // The command can always execute. Repeated logins are limited only by
            // IsLoginButtonEnabled, which raises no change notification.
            LogintoOracleCommand = new RelayCommand(o => LogintoOracleCommandExecute(o), o => true);
        }
        #endregion

        /// <summary>
        /// Initializes the login view model.
        /// </summary>
        public void InitializeLoginViewModel()
        {
            IsLoginSuccess = false;
            //Enable Login button
            IsLoginButtonEnabled = true;
            // A new connection object is created on every initialization, so OracleInstance
            // changes after a reset.
            objOraClass = new OracleLib.oraclass();
            //Intialize property with default value
            IsLoginViewVisible = true;
            // The user name field defaults to SYSTEM, while the host and password start empty and
            // must be filled in.
            OracleServerLoginUserName = "SYSTEM";
            ErrorMessage = string.Empty;
            OracleServerLoginHostAddress = string.Empty;
            OraclePassword = string.Empty;
            // Subscribers are notified so they can clear the PasswordBox, which the view model
            // cannot reach through binding.
            if (ClearPassword != null)
                ClearPassword();
        }


        /// <summary>
        /// Validates the credentials and logs in to the Oracle server.
        /// </summary>
        /// <param name="o">The password box holding the password.</param>
        /// <returns></returns>
        public async Task<bool> LogintoOracleCommandExecute(object o)
        {
            try
            {

                // Disabled before validation, but the empty-field checks return without enabling
                // it again.
                IsLoginButtonEnabled = false;
                uiContext = System.Threading.SynchronizationContext.Current;

                //Get the password control instance that executed this event
                PasswordBox passBox = (PasswordBox)o;

                // Assigning the password raises a change notification only when the value differs.
                OraclePassword = passBox.Password;
                //Login execution
                #region Validations

                if (OracleServerLoginUserName == string.Empty)
                {
                    ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_ORC_LOGIN_USERNAME");
                    return false;
                }

                if (OraclePassword == string.Empty)
                {
                    ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_ORC_LOGIN_PASSWORD");
                    IsLoginSuccess = false;
                    return false;
                }

                if (OracleServerLoginHostAddress == string.Empty)
                {
                    ErrorMessage = LocalizationUtility.GetLocalizedMessage("MSG_ORC_LOGIN_HOST");
                    IsLoginSuccess = false;
                    return false;
                }
                // Runs only after all three fields are non-empty. An empty return means the
                // connection succeeded. A non-empty return is the text to show the user.
                string OracleConnectionErrorMessage = await ConnectToOracleServer();
                if (!string.IsNullOrEmpty(OracleConnectionErrorMessage))
                {
                    ErrorMessage = OracleConnectionErrorMessage;
                    IsLoginSuccess = false;
                    return false;
                }
                else
                {
                    IsLoginViewVisible = false;
                    //Passing the logged in Oracle server info to the backup and restore viewmodels to do the execution with help of this info.
                    this.OracleServerRestoreVM.OracleServerLoginWindowViewModel = this;

                    this.OracleServerBackupVM.OracleServerLoginWindowViewModel = this;
                    this.OracleServerBackupVM.InitializeOracleServerView();
                    //setting visibility to hide login window and show other window UI based on Backup or Restore.
                    if (IsOracleServerRestore)
                        this.OracleServerRestoreVM.IsOracleServerRestoreVisible = true;
                    else
                        this.OracleServerBackupVM.IsOracleServerBackupVisible = true;
                    // Set after the target view has been made visible.
                    IsLoginSuccess = true;
                    return true;
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Written to logfile with the text and exception as arguments
                ObjUtil.Write_UITrace("Error in ServerBackupViewModel.LogintoOracleCommandExecute : " + ex.Message.ToString());
                // Failures are only traced. ErrorMessage and IsLoginSuccess are left unchanged.
                return false;
            }
        }

        private async Task<string> ConnectToOracleServer()
        {
            try
            {
                // The wait cursor is reset in finally, so it is cleared on success, failure and
                // exception alike.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                string strError = string.Empty, OracleConnectionErrorMsg = string.Empty;
                // The connection attempt runs on a thread-pool thread so the UI stays responsive.
                // The await resumes on the UI thread, so the property and cursor updates below run
                // there.
                if (!await Task.Run(() => { return objOraClass.GetOracleConnection(OracleServerLoginUserName, OraclePassword, OracleServerLoginHostAddress, ref strError); }))
                {
                    OracleConnectionErrorMsg = String.Format(LocalizationUtility.GetLocalizedMessage("MSG_ORC_LOGIN_ERROR"), OracleServerLoginHostAddress);
                    // Either code is treated as a bad user name or password. The generic host
                    // message is replaced, but the raw ORA- text may still be appended after it.
                    if (strError.Contains("ORA-01017") || strError.Contains("12154"))
                        OracleConnectionErrorMsg = LocalizationUtility.GetLocalizedMessage("MSG_ORC_LOGIN_INVALID_CREDENTIALS");
                    // Only the first ORA- segment is appended, and only when a blank-line
                    // terminator follows it. Otherwise the message is left without details.
                    int indexOfOracleError = strError.IndexOf("ORA-");
                    if (indexOfOracleError > -1)
                    {
                        // For "ORA-01017: invalid ...\n\r\nmore" the copied part is "ORA-01017:
                        // invalid ..." and the terminator is excluded.
                        int indexOfErrorEnd = strError.IndexOf("\n\r\n", indexOfOracleError);
                        if (indexOfErrorEnd > -1)
                            OracleConnectionErrorMsg += strError.Substring(indexOfOracleError, indexOfErrorEnd - indexOfOracleError);
                    }
                    // The button is re-enabled only on failure. After a successful login it stays
                    // disabled while the login view is hidden.
                    IsLoginButtonEnabled = true;
                }
                return OracleConnectionErrorMsg;
            }
            catch (Exception ex)
            {
                // Written to logfile with the text and exception as arguments
                IsLoginButtonEnabled = true;
                ObjUtil.Write_UITrace("Error in ServerBackupViewModel.ConnectToOracleServer() : " + ex.ToString());
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
            // Reached only after an exception. The generic login error is returned so the
            // caller treats the attempt as failed.
            return String.Format(LocalizationUtility.GetLocalizedMessage("MSG_ORC_LOGIN_ERROR"), OracleServerLoginHostAddress);
        }
    }
}
