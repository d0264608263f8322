/*
 * Runs every sign-in from the login screen. Each command builds a LoginBase kind and passes it to
 * Run, which wires its events to this view model, clears the old error, validates, and calls Login
 * on a worker thread through Start. The events then show an error, the list of accounts for an
 * e-mail, or the key panel. SelectAccount and SubmitPrivateKey continue the same currentLogin, and
 * a successful completion goes to the shell. Only after the shell accepts it is the remember-me
 * status saved and the follow-up thread started.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.LoginProcess
{
    /// <summary>
    /// The login screen: e-mail/user and password, SSO and Google/Apple/Microsoft sign-in, the
    /// choice between accounts that share an e-mail, and the private encryption key. Each sign-in
    /// runs a LoginBase kind on a worker thread; its events fill this screen, and a completed
    /// login goes to the shell (two-step verification, then the main view).
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Receives each successful login and decides whether it goes on; see OnLoginCompleted.
        /// </summary>
        private readonly ShellViewModel shell;
        /// <summary>
        /// The one login whose events are wired here. Run replaces it, and SelectAccount and
        /// SubmitPrivateKey continue it rather than starting a new one.
        /// </summary>
        private LoginBase currentLogin;
        private string userName = string.Empty;
        private string errorMessage = string.Empty;
        private bool isBusy;
        private bool isMultiAccountVisible;
        private bool isPrivateKeyVisible;
        private bool isNewPrivateKeyRequired;
        private bool isDefaultKeyChecked;
        private bool isRememberMeChecked;
        private string selectedAccount;

        public LoginViewModel(ShellViewModel shell)
        {
            this.shell = shell;
            // Secret reads the password from the command parameter, whether that is a PasswordBox
            // or a string. Every sign-in command is disabled while IsBusy, so a second login
            // cannot start while one runs on the worker.
            LoginCommand = new RelayCommand(o => Login(UserName, Secret(o)), o => !IsBusy);
            SSOLoginCommand = new RelayCommand(o => Run(new SSOLogin(UserName)), o => !IsBusy);
            // The three provider commands differ only in their last argument, and each passes the
            // typed UserName, which may be empty.
            GoogleSignInCommand = new RelayCommand(o => Run(new ThirdPartySignIn(UserName, string.Empty, false, "0")), o => !IsBusy);
            AppleSignInCommand = new RelayCommand(o => Run(new ThirdPartySignIn(UserName, string.Empty, false, "1")), o => !IsBusy);
            MicrosoftSignInCommand = new RelayCommand(o => Run(new ThirdPartySignIn(UserName, string.Empty, false, "2")), o => !IsBusy);
            // Raises the third-party cancel event with false.
            ContinueSignInCommand = new RelayCommand(o => ViewModelService.Instance.RaiseCancelThirdPartysignin(false));
            CancelSignInCommand = new RelayCommand(o =>
            {
                // Cancel is raised for both SSO and third-party sign-in, so it reaches whichever
                // kind is waiting.
                ViewModelService.Instance.RaiseCancelSSOsignin(true);
                ViewModelService.Instance.RaiseCancelThirdPartysignin(true);
            });
            // Enabled only once an account is chosen in the list.
            SelectAccountCommand = new RelayCommand(o => SelectAccount(SelectedAccount), o => !string.IsNullOrEmpty(SelectedAccount));
            // The parameter is the key panel: the key box and, for a new key, its confirmation box.
            SubmitPrivateKeyCommand = new RelayCommand(o => SubmitPrivateKey(Secret(KeyBox(o, "txtPrivateKey")), Secret(KeyBox(o, "txtConfirmPrivateKey"))));
        }

        public RelayCommand LoginCommand { get; }
        public RelayCommand SSOLoginCommand { get; }
        public RelayCommand GoogleSignInCommand { get; }
        public RelayCommand AppleSignInCommand { get; }
        public RelayCommand MicrosoftSignInCommand { get; }
        public RelayCommand ContinueSignInCommand { get; }
        public RelayCommand CancelSignInCommand { get; }
        public RelayCommand SelectAccountCommand { get; }
        public RelayCommand SubmitPrivateKeyCommand { get; }

        public string UserName { get { return userName; } set { SetProperty(ref userName, value); } }
        public string ErrorMessage { get { return errorMessage; } set { SetProperty(ref errorMessage, value); } }
        public bool IsBusy { get { return isBusy; } set { SetProperty(ref isBusy, value); } }
        /// <summary>
        /// OnMultiUserAccounts replaces the whole collection rather than filling it, so it raises
        /// the change for this property itself.
        /// </summary>
        public ObservableCollection<string> MultiUserList { get; private set; } = new ObservableCollection<string>();
        public string SelectedAccount { get { return selectedAccount; } set { SetProperty(ref selectedAccount, value); } }
        public bool IsMultiAccountVisible { get { return isMultiAccountVisible; } set { SetProperty(ref isMultiAccountVisible, value); } }
        public bool IsPrivateKeyVisible { get { return isPrivateKeyVisible; } set { SetProperty(ref isPrivateKeyVisible, value); } }
        /// <summary>The account has no key yet: the user sets one (or takes the default key).</summary>
        public bool IsNewPrivateKeyRequired { get { return isNewPrivateKeyRequired; } set { SetProperty(ref isNewPrivateKeyRequired, value); } }
        public bool IsDefaultKeyChecked { get { return isDefaultKeyChecked; } set { SetProperty(ref isDefaultKeyChecked, value); } }
        /// <summary>Remember me: the account signs in again when the program starts.</summary>
        public bool IsRememberMeChecked { get { return isRememberMeChecked; } set { SetProperty(ref isRememberMeChecked, value); } }

        /// <summary>Signs in with user (or e-mail) and password.</summary>
        public Task Login(string user, string password)
        {
            return Run(new CommonLogin(user, password));
        }

        /// <summary>At start: the account remembered on this computer signs in again (auto login).</summary>
        public Task SignInRemembered()
        {
            // The stored user name and password are read before the checks below decide whether to
            // use them.
            ReadWriteLoginDetails details = new ReadWriteLoginDetails();
            string user = details.GetUserName();
            string password = details.GetPassword(user);
            // SSO, Google, Apple and Microsoft accounts keep a one-time secret, not a password: they sign in at the provider again.
            if (details.ReadRememberMeStatus() != "1" || string.IsNullOrEmpty(user) || string.IsNullOrEmpty(password) || details.IsSSOAccount(user) || details.IsGoogleAccount(user) || details.IsAppleOrMicrosoftAccount(user))
                return Task.FromResult(0);
            UserName = user;
            IsRememberMeChecked = true;
            // The autologin flag is passed on to Login.
            return Run(new CommonLogin(user, password), true);
        }

        /// <summary>Continues a login with one of the accounts that share the e-mail address.</summary>
        public Task SelectAccount(string account)
        {
            // Only a CommonLogin session can switch accounts. With no such session or no account
            // chosen, nothing happens.
            CommonLogin login = currentLogin as CommonLogin;
            if (login == null || string.IsNullOrEmpty(account))
                return Task.FromResult(0);
            IsMultiAccountVisible = false;
            // The password from the first attempt is reused with the chosen account name.
            login.UpdateUserNameForMultiAccLogin(account, login.GetPassword());
            // This stops the repeated login from stopping at the account choice again.
            login.skipMultiAccountCheck = true;
            return Start(() => login.Login());
        }

        /// <summary>Sets (new account) or checks the private encryption key, or takes the default key.</summary>
        public Task SubmitPrivateKey(string privateKey, string confirmPrivateKey)
        {
            LoginBase login = currentLogin;
            if (login == null)
                return Task.FromResult(0);
            // For example, if UserName is "a@x" and SelectedAccount is "acct2", the key is checked
            // for "acct2". With no account chosen, the typed name is used.
            string user = string.IsNullOrEmpty(SelectedAccount) ? UserName : SelectedAccount;
            string password = login.GetPassword();
            // The values are copied into locals before the worker runs, so the call receives them
            // as they were at submit time.
            bool useDefault = IsDefaultKeyChecked;
            return Start(() => login.AuthenticatePrivateKey(user, password, privateKey, confirmPrivateKey, useDefault));
        }

        private Task Run(LoginBase login, bool isAutologin = false)
        {
            // Unhooks the previous login, so its events no longer update this screen.
            if (currentLogin != null)
                Unsubscribe(currentLogin);
            currentLogin = login;
            login.LoginErrorMessageReceived += OnError;
            login.MultiUserAccountsReceived += OnMultiUserAccounts;
            login.CheckIsMultiUserAccount += IsMultiAccountListed;
            login.LoginPrivateKeyRequired += OnPrivateKeyRequired;
            login.LoginCompleted += OnLoginCompleted;
            CommonLogin common = login as CommonLogin;
            // For a CommonLogin, the account list can also come from its MultiUserObj, which is
            // wired to the same handler. Unsubscribe does not unhook it.
            if (common != null)
                common.MultiUserObj.MultiUserAccountsReceived += OnMultiUserAccounts;
            // The old message is cleared first. If validation then fails, no worker starts and a
            // completed task is returned.
            ErrorMessage = string.Empty;
            if (!login.DoBasicValidationUICheck())
                return Task.FromResult(0);
            return Start(() => login.Login(isAutologin));
        }

        private void Unsubscribe(LoginBase login)
        {
            login.LoginErrorMessageReceived -= OnError;
            login.MultiUserAccountsReceived -= OnMultiUserAccounts;
            login.CheckIsMultiUserAccount -= IsMultiAccountListed;
            login.LoginPrivateKeyRequired -= OnPrivateKeyRequired;
            login.LoginCompleted -= OnLoginCompleted;
        }

        /// <summary>
        /// While the action runs, IsBusy disables the commands. The finally block resets IsBusy
        /// even if the action throws, and the exception then surfaces through the returned task.
        /// </summary>
        private async Task Start(System.Action action)
        {
            IsBusy = true;
            try
            {
                // Login work runs off the calling thread. Its events call the handlers below from
                // that work.
                await Task.Run(action);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private void OnError(string message, string user)
        {
            // A cancelled account's code "5" shows the cancelled-account text, as its log-off does.
            ErrorMessage = message == "5" ? Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON_ACCT_CANCEL"), string.IsNullOrEmpty(user) ? UserName : user) : message;
            // Only password logins count the failed attempt.
            if (currentLogin is CommonLogin)
                currentLogin.CheckforRetryCount();
        }

        private void OnMultiUserAccounts(ObservableCollection<string> accounts, string notification)
        {
            MultiUserList = accounts;
            RaisePropertyChanged(nameof(MultiUserList));
            ErrorMessage = notification;
            IsMultiAccountVisible = true;
        }

        private bool IsMultiAccountListed()
        {
            // Returns true only when more than one account is listed. With one account or none, it
            // returns false.
            return MultiUserList.Count > 1;
        }

        private void OnPrivateKeyRequired(bool isNewPrivateKeyRequired, bool isPrivateKeyConfRequired, bool isSSOLogin)
        {
            // Records whether a new key must be set, then shows the key panel. This handler reads
            // only the first flag.
            IsNewPrivateKeyRequired = isNewPrivateKeyRequired;
            IsPrivateKeyVisible = true;
        }

        private void OnLoginCompleted(bool loginStatus, string user, string password, bool is2faRequired)
        {
            // A failed completion leaves the panels and the stored status as they are.
            if (!loginStatus)
                return;
            IsPrivateKeyVisible = false;
            IsMultiAccountVisible = false;
            // If the shell does not accept the login, the remember-me status is not written and
            // the follow-up thread is not started.
            if (!shell.OnLoginCompleted(user, is2faRequired))
                return;
            ReadWriteLoginDetails details = new ReadWriteLoginDetails();
            // SignInRemembered signs in again at start only when this status is "1".
            details.WriteRememberMeStatus(IsRememberMeChecked ? "1" : "0");
            // Signed in: first-login steps, default settings and this computer's backup location.
            currentLogin.CommonThreadStart(details);
        }

        private static object KeyBox(object panel, string name)
        {
            // Looks up the named box inside the panel. A parameter that is not a FrameworkElement,
            // or a name that is not found, gives null, which Secret turns into an empty string.
            FrameworkElement element = panel as FrameworkElement;
            return element != null ? element.FindName(name) : null;
        }

        private static string Secret(object parameter)
        {
            PasswordBox box = parameter as PasswordBox;
            // A PasswordBox gives its Password and a string gives itself. Anything else, including
            // null, gives an empty string.
            return box != null ? box.Password : parameter as string ?? string.Empty;
        }
    }
}
