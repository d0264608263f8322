/*
 * Checks with a server whether an e-mail style login name maps to several accounts, and steers the
 * login flow from the reply. CheckIfMultiuserAccount is the entry point; it posts the name and
 * hands the raw reply text to CheckForMultiUsers, which classifies it. The result goes back to the
 * LoginBase passed in: an error message, a list of account names, or a rewritten user name with
 * the stored password. A true result lets the caller carry on; false means this class has already
 * reported an error or handed out the account list.
 */
using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.Utility;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.LoginProcess
{
    public class MultiUserValidation
    {
        /// <summary>
        /// Set to true only after the account list has been handed to the login flow; nothing in
        /// this class clears it again.
        /// </summary>
        public bool skipMultiAccountCheck = false;

        public delegate void MultiUserAccountHandler(ObservableCollection<string> multiUserList, string notification);
        /// <summary>
        /// The account list in this class is delivered through LoginBase.OnMultiAccReceived; this
        /// event is not raised here.
        /// </summary>
        public event MultiUserAccountHandler? MultiUserAccountsReceived;

        private LoginBase loginBaseobj;
        private Util objUtil;

        public MultiUserValidation(LoginBase login)
        {
            loginBaseobj = login;
            objUtil = login.objUtil;
        }

        /// <summary>
        /// Returns false only when CheckForMultiUsers has already reported an error or the account
        /// list to the login object; every other outcome is true.
        /// </summary>
        public bool CheckIfMultiuserAccount(string userName, HttpConnect objHttps, Client.Utility.GlobalOperation GlobalOP)
        {
            return ConnectServerForMultiUserAccount(userName, objHttps, GlobalOP);
        }

        private bool ConnectServerForMultiUserAccount(string userName, HttpConnect objHttps, Client.Utility.GlobalOperation GlobalOp)
        {
            try
            {
                objUtil.Write_UITrace("Connecting to server for MultiUserAccount check");
                // Names without '@' skip the server call and fall through to the final true.
                if (userName.Contains('@'))
                {
                    string strMailUserName = string.Empty;
                    bool isProxyEnable = GlobalOp.GetProxyStatus();
                    objHttps.IsAutoLogin = false;

                    // The trimmed name is URL-encoded and appended to the form parameter; the
                    // server's reply text comes back through the out parameter.
                    objHttps.ExecutePost(ResourceDictionary.Resources.GetResource("ServerName"), ResourceDictionary.Resources.GetResource("CGIPath"), ResourceDictionary.Resources.GetResource("CGIParam") + System.Web.HttpUtility.UrlEncode(userName.Trim()), isProxyEnable,
                        "POST", out strMailUserName, "application/x-www-form-urlencoded");

                    return CheckForMultiUsers(userName, strMailUserName);
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in MultiUserValidation.ConnectServerForMultiUserAccount: " + ex.Message.ToString());
            }
            // Reached for names without '@' and when the request or its handling throws, so a
            // failed check never blocks login.
            return true;
        }

        private bool CheckForMultiUsers(string userName, string strMailUserName)
        {
            string error = string.Empty;
            try
            {
                // An empty reply or one mentioning a send failure counts as "nothing to decide"
                // and lets login continue.
                if (string.IsNullOrEmpty(strMailUserName))
                {
                    return true;
                }

                if (strMailUserName.ToLower().Contains("sendfailure"))
                {
                    return true;
                }

                // Line breaks are removed outright, so account tokens that were on separate lines
                // are joined and only spaces still separate words in the later split.
                strMailUserName = strMailUserName.Replace("\n", "").Trim();
                strMailUserName = strMailUserName.Replace("\r", "").Trim();

                if (strMailUserName.ToLower().StartsWith("an unknown error occurred"))
                {
                    loginBaseobj.OnLoginErrorMessageReceived(LocalizationUtility.GetLocalizedMessage("MSG_NO_CONNECTION"));
                    return false;
                }
                else if (strMailUserName.ToLower().StartsWith("error: ") || strMailUserName.Trim().ToLower().Contains("not found") || strMailUserName.Trim().ToLower().Contains("too many rows"))
                {
                    if (strMailUserName.Trim().ToLower().Contains("not found"))
                    {
                        strMailUserName = string.Empty;
                        error = MKeys.MSG_UNABLE_TO_CONNECT;
                    }
                    else if (strMailUserName.Trim().ToLower().Contains("too many rows"))
                    {
                        strMailUserName = string.Empty;
                        error = LocalizationUtility.GetLocalizedMessage("MSG_MULTIPLE_ACCT_ASS_EMAIL");
                    }
                    else
                    {
                        error = LocalizationUtility.GetLocalizedMessage("MSG_MULTIPLE_ACCT_ASS_EMAIL");
                    }
                }
                else if ((!String.IsNullOrEmpty(strMailUserName) && strMailUserName.ToLower().StartsWith("success:")) &&
                    (Client.Utility.UserDetails.IDRIVEAPPLICATION == 4 || Client.Utility.UserDetails.IDRIVEAPPLICATION == 3)
                    || (!String.IsNullOrEmpty(strMailUserName) &&
                    (Client.Utility.UserDetails.IDRIVEAPPLICATION == 1 || Client.Utility.UserDetails.IDRIVEAPPLICATION == 2)))
                {
                    strMailUserName = strMailUserName.Replace("Success:", "");
                    strMailUserName = strMailUserName.Trim();

                    char[] delimiters = new char[] { '\r', '\n', ' ' };
                    var words = strMailUserName.Split(delimiters, StringSplitOptions.RemoveEmptyEntries).ToList();
                    // Keeps only tokens containing "active" in any case. For example, "Success:
                    // a:Active b:Active" gives ["a:Active", "b:Active"].
                    words = words.Where(x => x.ToLowerInvariant().Contains("active")).ToList();

                    // Two or more active accounts: the ":Active" suffixes are stripped, the names
                    // go to the login object, and login stops here.
                    if (words.Count > 1 && !strMailUserName.ToLower().Contains("invalid characters in email"))
                    {
                        if (words.Any())
                        {
                            words = (from x in words
                                     select x.Replace(":Active", "")).ToList();
                            var infoData = new ObservableCollection<string>();
                            foreach (var word in words)
                            {
                                infoData.Add(word);
                            }

                            loginBaseobj.OnMultiAccReceived(infoData, LocalizationUtility.GetLocalizedMessage("MSG_MULTIPLE_ACCT_ASS_EMAIL"));
                            skipMultiAccountCheck = true;
                            return false;
                        }
                    }
                    else
                    {
                        // With no matching word, words[0] throws; the catch below logs it and the
                        // method then returns true unless an error was set. For example,
                        // "jdoe:Active" becomes the lower-cased login name "jdoe", passed on
                        // together with the current password.
                        strMailUserName = words[0];
                        if (strMailUserName.ToLower().Contains(":active"))
                        {
                            userName = strMailUserName.ToLower().Replace(":active", "");
                            ((CommonLogin)loginBaseobj).UpdateUserNameForMultiAccLogin(userName, loginBaseobj.GetPassword());
                        }
                        else if (strMailUserName.ToLower().Contains(":cancel"))
                        {
                            // Passed on unchanged as the error value given to
                            // OnLoginErrorMessageReceived.
                            error = "5";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                objUtil.Write_UITrace("Error in MultiUserValidation.CheckForMultiUsers: " + ex.Message.ToString());
            }

            // Every error chosen above is reported here, after the try, so an exception thrown
            // after the error was set still reports it.
            if (!string.IsNullOrEmpty(error))
            {
                loginBaseobj.OnLoginErrorMessageReceived(error);
                return false;
            }

            return true;
        }
    }
}
