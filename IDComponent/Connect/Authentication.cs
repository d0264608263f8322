using System;
using System.Text.RegularExpressions;
using System.Web;
using IDComponent.AppResource;
using IDComponent.Utility;

namespace IDComponent.Connect
{
    /// <summary>
    /// Signs a user in at the web service (resource "ServerName", page <see cref="LoginPage"/>).
    /// The answer is one XML-like item: message="SUCCESS" or "ERROR", desc with the error key
    /// (for example "MSG_EVS_LOGIN_ERR_INVALID_UID_PWD" or "KEY::value"), and the account's
    /// details as further attributes, which are stored in the user's server INI under their
    /// upper-case names (ACCSTATUS, PLAN, QUOTASERVER, ...).
    /// </summary>
    public class Authentication
    {
        public const string LoginPage = "/evs/validateAccount?";

        private static readonly Regex attribute = new Regex("([A-Za-z_][A-Za-z0-9_]*)=\"([^\"]*)\"");
        private readonly Util util;

        public Authentication(string logPath, string exePath)
        {
            util = new Util(logPath, exePath);
        }

        /// <summary>
        /// Returns true when the service accepts the user. errorMessage gets the service's desc on
        /// refusal and "sendfailure" when the service is not reached; loginData gets the mapped sync
        /// account. The account details are stored even on refusal, so that the callers can read
        /// ACCSTATUS and ACCBLOCKED.
        /// </summary>
        public bool Cont_login(string userName, string password, bool proxy, ref string errorMessage, ref SyncLoginOutData loginData, string source, bool writeTrace = true)
        {
            userName = (userName ?? string.Empty).Trim();
            string reply;
            bool answered = new HttpConnect(util.APPDATA_PATH, util.EXEPATH).ExecutePost(ResourceDictionary.Resources.GetResource("ServerName"), LoginPage,
                "uid=" + HttpUtility.UrlEncode(userName) + "&pwd=" + HttpUtility.UrlEncode(password ?? string.Empty) + "&source=" + HttpUtility.UrlEncode(source ?? string.Empty),
                proxy, "POST", out reply, "application/x-www-form-urlencoded");
            if (!answered && reply == HttpConnect.SendFailure)
            {
                errorMessage = HttpConnect.SendFailure;
                return false;
            }

            string message = string.Empty;
            string desc = string.Empty;
            foreach (Match match in attribute.Matches(reply ?? string.Empty))
            {
                string name = match.Groups[1].Value;
                string value = HttpUtility.HtmlDecode(match.Groups[2].Value);
                if (string.Equals(name, "message", StringComparison.OrdinalIgnoreCase))
                {
                    message = value;
                }
                else if (string.Equals(name, "desc", StringComparison.OrdinalIgnoreCase))
                {
                    desc = value;
                }
                else if (string.Equals(name, "mappedsyncuser", StringComparison.OrdinalIgnoreCase))
                {
                    loginData.strMappedSyncUser = value;
                }
                else if (string.Equals(name, "mappedsyncpwd", StringComparison.OrdinalIgnoreCase))
                {
                    loginData.strMappedSyncUserPwd = value;
                }
                else if (string.Equals(name, "syncpns", StringComparison.OrdinalIgnoreCase))
                {
                    loginData.strSyncPNS = value;
                }
                else if (userName.Length > 0)
                {
                    util.WriteUserServerProfile(name.ToUpperInvariant(), value, userName);
                }
            }
            if (writeTrace)
            {
                util.Write_Trace("Login of " + userName + " (" + source + "): " + (message.Length > 0 ? message : "no answer"));
            }
            if (string.Equals(message, "SUCCESS", StringComparison.OrdinalIgnoreCase))
            {
                errorMessage = string.Empty;
                return true;
            }
            // A refusal without a description (a cancelled or expired account: its ACCSTATUS is stored)
            // leaves the message empty; an answer that is no login result is unable to connect.
            errorMessage = message.Length > 0 ? desc : "MSG_UNABLE_TO_CONNECT";
            return false;
        }
    }
}
