using System.IO;
using System.Linq;
using System.Threading;
using BriveDor.ViewModels.LoginProcess;
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BriveDor.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// The file name is fixed, so every run reuses and overwrites the same temp file.
        /// </summary>
        internal static readonly string DataFile = Path.Combine(Path.GetTempPath(), "brivedor-login-tests-accounts.json");
        /// <summary>
        /// No static constructor exists, so this initializer is only sure to have run once a static
        /// field is accessed. The 2FA test reads started for that reason.
        /// </summary>
        internal static readonly object started = StartWebService();

        /// <summary>The web service stand-in on 127.0.0.1:8081 (the ServerName resource), with its shipped accounts.</summary>
        private static object StartWebService()
        {
            // The shipped accounts.json is copied so the service writes its mails into DataFile
            // rather than next to its assembly.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(WebService.Program).Assembly.Location), "accounts.json"), DataFile, true);
            Thread listener = new Thread(() =>
            {
                // An HttpListenerException from Main ends the background thread quietly. Any other
                // exception there would be unhandled and end the process.
                try { WebService.Program.Main(new[] { DataFile, "http://127.0.0.1:8081/" }); }
                catch (System.Net.HttpListenerException) { }
            }) { IsBackground = true };
            listener.Start();
            // A fixed one-second pause gives the listener time to start before the first request.
            Thread.Sleep(1000);
            return listener;
        }

        private static void SignIn(string user, string password)
        {
            // Both the in-memory user and the ini's UserName are set, so code that reads either
            // one sees the same user.
            CurrentUserData.Username = user;
            CurrentUserData.Password = password;
            Util util = new Util();
            util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", user);
        }

        [Fact]
        public void CloudDeleteLogsOffAndClearsTheDevice()
        {
            SignIn("logoff-user", "pass");
            Util util = new Util();
            // The device id is set beforehand so the logoff's clearing of it can be observed.
            util.WriteUserServerProfile("DeviceId", "5c0b14b5z", "logoff-user");
            bool raised = false;
            ViewModelService.Instance.LogoutUser += deleted => raised = deleted;

            new Logout().LogOffFromAccount(Logout.LogOffAccountReason.CloudDelete);

            // deviceId starts as "x", so reading back an empty string proves the value was
            // cleared, not left unread.
            string deviceId = "x", pending = string.Empty;
            util.ReadUserServerProfile("logoff-user", "DeviceId", ref deviceId);
            util.ReadUserServerProfile("logoff-user", "IS_DELETE_NOTIF_PENDING", ref pending);
            Assert.True(ViewModelService.Instance.IsDisconnect);
            Assert.True(raised);
            Assert.Equal(string.Empty, deviceId);
            Assert.Equal("1", pending);
        }

        [Fact]
        public void TwoStepVerificationAcceptsOnlyTheSentCode()
        {
            Assert.NotNull(started);
            SignIn("demo2", "demo2-pass");
            TwoFAServerCallHelper helper = new TwoFAServerCallHelper();
            TwoFAServerCallHelper.ErrorMessage? refused = null;
            helper.TwoFAErrorToOTPVerifyWindow += (error, text) => refused = error;

            Assert.True(helper.Check2FAEnable());
            Assert.Equal("demo@example.com", helper.MailId);
            // The code the service sent is the "code" of the last entry in the "mails" array of
            // its data file.
            string code = (string)JObject.Parse(File.ReadAllText(DataFile))["mails"].Last()["code"];
            // The wrong code is picked to differ from the real one: "111111" if the real code is
            // "000000", otherwise "000000".
            string wrong = code == "000000" ? "111111" : "000000";

            // A wrong attempt is made first and reported as InvalidCode. The real code is still
            // accepted after that.
            Assert.False(helper.Validate2FAEnable(wrong, "1"));
            Assert.Equal(TwoFAServerCallHelper.ErrorMessage.InvalidCode, refused);
            Assert.True(helper.Validate2FAEnable(code, "1"));
        }

        [Fact]
        public void FirstLoginAsksForTheDefaultBackupSetOnce()
        {
            SignIn("first-login-user", "pass");
            new Util().WriteUserServerProfile("FirstLogin", "0", "first-login-user");
            int defaultSetRequests = 0;
            // The delegate is kept in a variable so the same instance can be removed in the
            // finally block.
            ViewModelService.FirstLoginHandler count = () => defaultSetRequests++;
            ViewModelService.Instance.DefaultBackupsetCreation += count;
            try
            {
                new ReadWriteLoginDetails().DoFirstLogin();
                // The second call finds FirstLogin already "1", so the handler is raised once in
                // total.
                new ReadWriteLoginDetails().DoFirstLogin();
            }
            finally
            {
                ViewModelService.Instance.DefaultBackupsetCreation -= count;
            }
            string firstLogin = string.Empty;
            new Util().ReadUserServerProfile("first-login-user", "FirstLogin", ref firstLogin);
            Assert.Equal(1, defaultSetRequests);
            Assert.Equal("1", firstLogin);
        }
    }
}
