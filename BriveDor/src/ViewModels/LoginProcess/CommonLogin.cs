using System;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web.UI;
using Client.Utility;
using IDComponent.Connect;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Utility;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;



/// <summary>
/// Contains methods used to login to BriveDor with the user's username & password.
/// </summary>
namespace BriveDor.ViewModels.LoginProcess
{
    /// <summary>
    /// A class which inherits LoginBase & is responsible for validation and login of normal user
    /// </summary>
    public class CommonLogin : LoginBase
    {
        /// <summary>
        /// Created lazily on first use and given this login object.
        /// </summary>
        private MultiUserValidation multiUserObj;
        
        /// <summary>
        /// Multiuser validation object which checks whether the Account is multiuser or not
        /// </summary>
        public MultiUserValidation MultiUserObj
        {
            get
            {
                if (multiUserObj == null)
                {
                    multiUserObj = new MultiUserValidation(this);
                }
                return multiUserObj;
            }
        }

        private string userName = string.Empty;
        private string password = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommonLogin" /> class.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="passWord">The pass word.</param>
        public CommonLogin(string userName, string passWord)
            :base(userName, passWord,false,false)
        {
            this.userName = userName;
            this.password = passWord;
        }

        /// <summary>
        /// Both the local fields and the base class copies are updated so that later validation and
        /// events use the chosen account.
        /// </summary>
        public void UpdateUserNameForMultiAccLogin(string userName, string passWord)
        {
            this.userName = userName;
            this.password = passWord;
            UpdatePassword(password);
            UpdateUserName(userName);
        }

        #region Private Methods

        /// <summary>
        /// Does the validation of user & error messages based on the validation result
        /// </summary>
        public override void DoVaildation()
        {
            try
            {
                // A certificate failure is turned into the localized unable-to-connect message
                // before the general handling below.
                if (!string.IsNullOrEmpty(this.ErrorMsgFromServer) && this.ErrorMsgFromServer.Equals("INVALID_CERT"))
                {
                    this.ErrorMsgFromServer = LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_TO_CONNECT");
                }

                if (!string.IsNullOrEmpty(this.ErrorMsgFromServer))
                {
                    // The server may send "KEY::v1::v2". KEY is localized and the remaining parts
                    // are joined as {0}. For example, "KEY::a::b" gives Format(localized KEY,
                    // "a,b").
                    string[] serverErrMsg = this.ErrorMsgFromServer.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);                    
                    var brokenPlanValueMessage = "";

                    if (serverErrMsg.Length > 1)
                    {
                        for (int index = 1; index < serverErrMsg.Length; index++)
                        {
                            brokenPlanValueMessage = brokenPlanValueMessage + serverErrMsg[index] + ",";
                        }
                        brokenPlanValueMessage = brokenPlanValueMessage.TrimEnd(',');
                        this.ErrorMsgFromServer = string.Format(LocalizationUtility.GetLocalizedMessage(serverErrMsg[0]), brokenPlanValueMessage);
                    }
                    else if (this.ErrorMsgFromServer.Equals("sendfailure"))
                    {
                        // For "sendfailure", the user's "_chk" file is deleted and the no-connection
                        // text is raised.
                        Util.Delete(false, this.GlobalOp.sAppPath + IBCOMMON + "\\" + userName + "\\" + userName + "_chk");
                        this.ErrorMsgFromServer = LocalizationUtility.GetLocalizedMessage("MSG_NO_CONNECTION");
                    }
                    else
                    {
                        this.ErrorMsgFromServer = LocalizationUtility.GetLocalizedMessage(serverErrMsg[0]);
                        // A password-reset error gets an extra note when scheduled data exists for
                        // this user.
                        if (serverErrMsg[0] == "MSG_EVS_LOGIN_ERR_USER_PWD_RESET"
                            && this.objUtil.IsSchDataAvailable(this.userName))
                        {
                            this.ErrorMsgFromServer = this.ErrorMsgFromServer + Environment.NewLine + Environment.NewLine + LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_USER_PWD_RESET_NOTE");
                        }
                    }
                    // Raised for every non-empty server message, whichever branch built it.
                    this.OnLoginErrorMessageReceived(this.ErrorMsgFromServer);
                }

            }
            catch (Exception ex)
            {
                this.objUtil.Write_UITrace("Error in CommonLogin.DoValidation: " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// An event triggers when Login error message is received
        /// </summary>
        /// <param name="error">Login error message</param>
        public override void OnLoginErrorMessageReceived(string error)
        {
            base.OnLoginErrorMessageReceived(error);
        }


        /// <summary>
        /// Login to BriveDor.
        /// </summary>
        public override void Login(bool isAutologin = false)
        {
            try
            {
                objUtil.Write_UITrace("Login started for IsNormalLogin and autologin is :" + isAutologin);
                GrantPermissions();
                IsAutoLogin = isAutologin;
                // Only a successful authentication goes on to the private-key check. Otherwise the
                // error has already been reported during validation.
                bool loginState = NormalLoginAuthentication(isAutologin);

                if (loginState)
                {
                    if (PrivateKeyValidationObj.AssignPrivateKey(userName, password, loginState))
                    {
                        objUtil.WriteUITrace("Called SetUserDetails from CommonLogin");
                        SetUserDetails(true);
                        RaiseLoginSuccessEvent(userName, password, loginState,true);
                    }
                    else
                    {
                        objUtil.Write_UITrace("Check of Private key required for Username : " + userName);
                        // The key could not be assigned, so the UI is told whether a new key or
                        // key configuration is needed.
                        this.RaisePrivateKeyEvent(PrivateKeyValidationObj.IsNewPrivateKeyRequired, PrivateKeyValidationObj.IsprivateKeyConfigurationRequired,false);
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace ("Error in CommonLogin.Login: " + ex.Message.ToString());
            }
        }
        

        /// <summary>
        /// Authenticate BriveDor username & password, it first checks for new MultiUser Account
        /// and does server validation.
        /// </summary>
        /// <returns>Returns true if there is no multiuser account and, username & password
        /// is valid else returns false.</returns>
        private bool NormalLoginAuthentication(bool isAutologin = false)
        {
            // Auto-login skips the multi-user check and goes straight to server validation. When
            // that check does run, its result decides whether server validation happens at all.
            bool authenticationState = false;
            try
            {
                bool isMultiUser = false;

                string ssoAccount = "0";
                // The account is recorded as not using single sign-on (nor Apple, Microsoft or Google sign-in) before anything else runs.
                foreach (string account in new[] { "ISSSOACCOUNT", "ISAPPLEACCOUNT", "ISMICROSOFTACCOUNT", "ISGOOGLEACCOUNT" })
                    this.objUtil.WriteUserProfile(this.AppPath + IBCOMMON + "\\" + userName + "\\", IBWINSERVERINI,ELMERAIDRIVE, account, ssoAccount);

                objUtil.Write_UITrace("Started Login Authentication for IsNormalLogin");

                if (!isAutologin)
                {
                    if (!skipMultiAccountCheck)
                    {
                        authenticationState = this.MultiUserObj.CheckIfMultiuserAccount(userName, objHttps, this.GlobalOp);
                        // This result is only logged here.
                        isMultiUser = OnCheckMultiAcc();

                        objUtil.Write_UITrace("Ended MultiUser Checks and MultiUserAccount: " + isMultiUser);
                    }
                    else
                    {
                        authenticationState = true;
                    }

                }

                if (authenticationState | isAutologin)
                {
                    objUtil.Write_UITrace("Started Server Validation of Username and Password ");

                    authenticationState = DoServerValidation(userName, password);

                    objUtil.Write_UITrace("Ended Server Validation of Username and Password and Login State is " + authenticationState);

                    if (!authenticationState)
                    {
                        DoVaildation();
                        // ValidateUserDetails runs only when DoVaildation produced no server
                        // message.
                        if (string.IsNullOrEmpty(ErrorMsgFromServer))
                        {
                            ValidateUserDetails(userName, password, authenticationState);
                        }
                    }
                    else
                    {
                       // The per-user retry count and retry time are reset only when the server
                       // returned no message at all.
                       if(ErrorMsgFromServer=="")
                        {
                            this.objUtil.WriteUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LTRY_" + userName, "0");
                            this.objUtil.WriteUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "LTRYTIME_" + userName, "");
                        }                       
                    }
                }
                return authenticationState;
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace ("Error in CommonLogin.NormalLoginAuthentication: " + ex.Message.ToString());
                // Returns whatever state had been reached before the exception.
                return authenticationState;
            }
        }


        #endregion Private Methods

        /// <summary>
        /// AuthenticatePrivateKey is responsible for validating private
        /// private key encryption algorithms
        /// </summary>
        /// <param name="userName">String parameter, contains username</param>
        /// <param name="passWord">String parameter, contains password</param>
        /// <param name="privateKey">String parameter private Key</param>
        /// <param name="confirmPrivateKey">String parameter confirmed private key</param>
        /// <param name="isDefaultPvtKeyChecked">Boolean value for default private key check box value</param>
        public override void AuthenticatePrivateKey(string userName, string passWord, string privateKey, string confirmPrivateKey, bool isDefaultPvtKeyChecked)
        {
            try
            {
                bool authenticationState = PrivateKeyValidationObj.AuthenticatePrivateKey(userName, password, privateKey, confirmPrivateKey, isDefaultPvtKeyChecked);

                if (authenticationState)
                {
                    this.objUtil.WriteUITrace("CommonLogin.SetUserDetails call after private key authentication is successful");
                    SetUserDetails(true);
                    RaiseLoginSuccessEvent(userName, password, authenticationState,false);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace ("Error in CommonLogin.AuthenticatePrivateKey: " + ex.Message.ToString());
            }
        }
    }
}
