using System;
using System.Web;
using Client.Utility;
using IDComponent.AppResource;
using IDComponent.Connect;
using IDComponent.Utility;

namespace BriveDor.ViewModels.Utility
{
    /// <summary>
    /// Two-step verification calls of the web service for the signed-in account: whether the
    /// account asks for a code (the service then sends one), and checking a code the user typed.
    /// </summary>
    public class TwoFAServerCallHelper
    {
        public enum ErrorMessage
        {
            RateLimiter,
            InvalidCode
        }

        public delegate void TwoFAErrorHandler(ErrorMessage errorMessage, string scriptResponse);

        /// <summary>Raised when the service refuses a code: too many attempts, or a wrong code.</summary>
        public event TwoFAErrorHandler TwoFAErrorToOTPVerifyWindow;

        /// <summary>Ask for the code by e-mail even when the account uses another method.</summary>
        public bool isResendMail;

        /// <summary>Where the service sent the code (the account's e-mail address).</summary>
        public string MailId { get; private set; } = string.Empty;

        /// <summary>How the code was sent: "1" mail, "2" authenticator app, "3" mobile.</summary>
        public string OTPType { get; private set; } = "1";

        /// <summary>True when the account has two-step verification on; the service has then sent a code.</summary>
        public bool Check2FAEnable()
        {
            string reply = Call("/evs/sendTwoFACode", "&mode=" + (isResendMail ? "mail" : "default"));
            if (Util.GetAttributeValue("message=\"", reply) != "SUCCESS")
                return false;
            MailId = HttpUtility.HtmlDecode(Util.GetAttributeValue("email=\"", reply));
            OTPType = Util.GetAttributeValue("otptype=\"", reply);
            return Util.GetAttributeValue("twofa=\"", reply) == "on";
        }

        /// <summary>True when the service accepts the code; otherwise TwoFAErrorToOTPVerifyWindow tells why.</summary>
        public bool Validate2FAEnable(string code, string otpType)
        {
            string reply = Call("/evs/verifyTwoFACode", "&code=" + HttpUtility.UrlEncode(code) + "&otptype=" + HttpUtility.UrlEncode(otpType));
            if (Util.GetAttributeValue("message=\"", reply) == "SUCCESS")
                return true;
            string desc = HttpUtility.HtmlDecode(Util.GetAttributeValue("desc=\"", reply));
            TwoFAErrorToOTPVerifyWindow?.Invoke(desc.Contains("exceeded the number of attempts") ? ErrorMessage.RateLimiter : ErrorMessage.InvalidCode, desc);
            return false;
        }

        private static string Call(string page, string data)
        {
            GlobalOperation globalOp = new GlobalOperation();
            string reply;
            new HttpConnect(globalOp.sLogPath, globalOp.sEXEPath).ExecutePost(ResourceDictionary.Resources.GetResource("ServerName"), page,
                "uid=" + HttpUtility.UrlEncode(CurrentUserData.Username ?? string.Empty) + "&pwd=" + HttpUtility.UrlEncode(CurrentUserData.Password ?? string.Empty) + data,
                globalOp.GetProxyStatus(), "POST", out reply, "application/x-www-form-urlencoded");
            return reply ?? string.Empty;
        }
    }
}
