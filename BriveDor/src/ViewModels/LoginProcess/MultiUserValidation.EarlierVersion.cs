/*
 * Asks the server which accounts are tied to an e-mail login and decides whether the login may
 * continue. CheckIfMultiuserAccount posts the address through HttpConnect and passes the reply to
 * CheckForMultiUsers. That method sorts the reply into a pass-through, an error, a list of several
 * accounts, or one account whose name replaces the login name. Outcomes go back through the
 * LoginBase given to the constructor: errors through OnLoginErrorMessageReceived, account lists
 * through OnMultiAccReceived, and a single account through
 * CommonLogin.UpdateUserNameForMultiAccLogin. True lets the login go on; false means a message or
 * an account list was raised instead.
 */
using Client.Utility;
using IDComponent;
using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Utility;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Web;

namespace BriveDor.ViewModels.LoginProcess
{
    public class MultiUserValidation
    {
        /// <summary>
        /// The handler receives the account names and the notification text to show with them.
        /// </summary>
        public delegate void MultiUserAccountHandler(ObservableCollection<string> multiUserList, string notification);
        public event MultiUserAccountHandler MultiUserAccountsReceived;

        /// <summary>
        /// Set to true only after a multi-account list is passed on; nothing in this class reads or
        /// resets it.
        /// </summary>
        public bool skipMultiAccountCheck = false;//this variable should not be cleared until user signs out.
        private LoginBase loginBaseobj;
        private Util objUtil;

        /// <summary>
        /// Shares the login's Util so traces go to the same log; the given LoginBase receives every
        /// callback raised below.
        /// </summary>
        public MultiUserValidation(LoginBase login)
        {
            loginBaseobj = login;
            objUtil = login.objUtil;
        }

        public bool CheckIfMultiuserAccount(string userName, HttpConnect objHttps, GlobalOperation GlobalOP)
        {
            return ConnectServerForMultiUserAccount(userName, objHttps, GlobalOP);
        }

        private bool ConnectServerForMultiUserAccount(string userName, HttpConnect objHttps, GlobalOperation GlobalOp)
        {
            try
            {
                objUtil.Write_UITrace("Connecting to server for MultiUserAccount check");
                // Names without '@' skip the server entirely and fall through to return true.
                if (userName.Contains('@'))
                {
                    string strMailUserName = string.Empty;
                    bool blnProxyStatus = GlobalOp.GetProxyStatus();

                    // Auto-login is switched off on the passed HttpConnect before posting and is
                    // not restored here.
                    objHttps.IsAutoLogin = false;
                    // The body is CGIParam followed by the trimmed, URL-encoded address, sent as
                    // form data; the raw reply comes back in strMailUserName.
                    objHttps.ExecutePost(ResourceDictionary.Resources.GetResource("ServerName"), ResourceDictionary.Resources.GetResource("CGIPath"), ResourceDictionary.Resources.GetResource("CGIParam") + HttpUtility.UrlEncode(userName.Trim()), blnProxyStatus, "POST", out strMailUserName, "application/x-www-form-urlencoded", false);
                    return CheckForMultiUsers(userName, strMailUserName);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in MultiUserValidation.ConnectServerForMultiUserAccount: " + ex.Message.ToString());
            }
            // Reached for names without '@' and after any exception, so a failed request lets the
            // login continue.
            return true;
        }

        private bool CheckForMultiUsers(string userName, string strMailUserName)
        {
            string errMsg = string.Empty;
            try
            {
                // Empty replies and replies mentioning sendfailure count as no multi-account
                // answer and allow the login.
                if (string.IsNullOrEmpty(strMailUserName))
                    return true;
                if (strMailUserName.IndexOf("sendfailure", StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
                // Line breaks are removed so the prefix checks below see a single line; spaces
                // stay and later separate the accounts.
                strMailUserName = strMailUserName.Replace("\n", "").Trim();
                strMailUserName = strMailUserName.Replace("\r", "").Trim();
                // An unknown-error reply raises the no-connection message directly and returns
                // without reaching the errMsg path.
                if (strMailUserName.StartsWith("an unknown error occurred", StringComparison.OrdinalIgnoreCase))
                {
                    loginBaseobj.OnLoginErrorMessageReceived(LocalizationUtility.GetLocalizedMessage("MSG_NO_CONNECTION"));
                    return false;
                }

                // Each of these three markers ends in an error: "not found" maps to
                // MKeys.MSG_UNABLE_TO_CONNECT, while "too many rows" and any other "error: " reply
                // map to the multiple-account message.
                if (strMailUserName.StartsWith("error: ", StringComparison.OrdinalIgnoreCase) || strMailUserName.Trim().IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0
                    || strMailUserName.Trim().IndexOf("too many rows", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (strMailUserName.Trim().IndexOf("not found", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        strMailUserName = string.Empty;
                        errMsg = MKeys.MSG_UNABLE_TO_CONNECT;
                    }
                    else if (strMailUserName.Trim().IndexOf("too many rows", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        strMailUserName = string.Empty;
                        errMsg = LocalizationUtility.GetLocalizedMessage("MSG_MULTIPLE_ACCT_ASS_EMAIL");
                    }
                    else
                    {
                        errMsg = LocalizationUtility.GetLocalizedMessage("MSG_MULTIPLE_ACCT_ASS_EMAIL");
                    }
                }
                else if ((!string.IsNullOrEmpty(strMailUserName) && strMailUserName.StartsWith("success:", StringComparison.OrdinalIgnoreCase) && (UserDetails.IDRIVEAPPLICATION == IDRIVEAPPLICATION_ID.DEVICE_RECOVERY_APP || UserDetails.IDRIVEAPPLICATION == IDRIVEAPPLICATION_ID.BRIVEDOR_APP))
                    || (!string.IsNullOrEmpty(strMailUserName) && (UserDetails.IDRIVEAPPLICATION == IDRIVEAPPLICATION_ID.ELMERA_APP|| UserDetails.IDRIVEAPPLICATION == IDRIVEAPPLICATION_ID.IBARRACUDA_APP)))
                {
                    // DEVICE_RECOVERY and BRIVEDOR replies need a "success:" prefix. ELMERA and
                    // IBARRACUDA accept any non-error reply.
                    strMailUserName = strMailUserName.Replace("Success:", "");
                    strMailUserName = strMailUserName.Trim();
                    // Example: "Success: a@x:Active b@x:Active" becomes "a@x:Active b@x:Active"
                    // and splits on CR, LF and spaces into two tokens.
                    string[] stringSeparators = new string[] { "\r", "\n", " " };
                    var listAccounts = strMailUserName.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Keeps only tokens whose lowercase text contains "active"; all other tokens
                    // are dropped before counting.
                    listAccounts = listAccounts.Where(x => x.ToLowerInvariant().Contains("active")).ToList(); // remove inactive users;

                    // Two or more kept tokens, with no invalid-characters notice in the reply, go
                    // to the account picker; e.g. the two tokens above become "a@x" and "b@x".
                    if (listAccounts.Count > 1 && strMailUserName.IndexOf("invalid characters in email", StringComparison.OrdinalIgnoreCase)<0)
                    {
                        if (listAccounts.Any())
                        {
                            listAccounts = listAccounts.Select(x => x.Replace(":Active", "")).ToList();
                            var observableaccounts = new ObservableCollection<string>();
                            foreach (var account in listAccounts)
                            {
                                observableaccounts.Add(account);
                            }
                            loginBaseobj.OnMultiAccReceived(observableaccounts, LocalizationUtility.GetLocalizedMessage("MSG_MULTIPLE_ACCT_ASS_EMAIL"));
                            skipMultiAccountCheck = true;
                            return false;// indicate as error to show the view
                        }
                    }
                    else
                    {
                        // When one token is kept, or the reply carries the invalid-characters
                        // notice, the first token decides. With no kept token, indexing [0]
                        // throws; the catch traces it and the method returns true because errMsg
                        // is still empty.
                        strMailUserName = listAccounts[0];
                        if (strMailUserName.IndexOf(":active", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // The token is lowercased before ":active" is removed, e.g.
                            // "A@x:Active" gives "a@x", which replaces the login name along with
                            // the current password. If loginBaseobj is not a CommonLogin, the cast
                            // throws, the catch traces it and the method returns true.
                            userName = strMailUserName.ToLowerInvariant().Replace(":active", "");
                            ((BriveDor.ViewModels.LoginProcess.CommonLogin)loginBaseobj).UpdateUserNameForMultiAccLogin(userName, loginBaseobj.GetPassword());

                        }
                        else if (strMailUserName.IndexOf(":cancel", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            // The literal "5" becomes the error message raised after the try
                            // block.
                            errMsg = "5";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in MultiUserValidation.CheckForMultiUsers: " + ex.Message.ToString());
            }
            // A non-empty errMsg is raised through LoginBase and stops the login with false;
            // otherwise the login is allowed with true.
            if (!string.IsNullOrEmpty(errMsg))
            {
                loginBaseobj.OnLoginErrorMessageReceived(errMsg);
                return false;// indicate error to stop the application from starting
            }
            return true; //Login to be allowed of no error message received.
        }
    }
}
