extern alias app;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using app::BriveDor.ViewModels;
using app::BriveDor.ViewModels.LoginProcess;
using BriveDor.ViewModels.Utility;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// The shell's start and sign-in (ShellViewModel with its LoginViewModel, as Shell.xaml joins
    /// them) against the web service stand-in started by LoginTests. The shell's window parts
    /// (password boxes, the verification window) are WPF: the tests give their values.
    /// </summary>
    public class ShellLoginTests
    {
        /// <summary>The shell as the program starts it; unless kept, no account is remembered from an earlier test.</summary>
        internal static ShellViewModel Start(bool keepRemembered = false)
        {
            Assert.NotNull(LoginTests.started);
            if (!keepRemembered)
            {
                Util util = new Util();
                util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "StatusKey", "0");
            }
            return (ShellViewModel)Activator.CreateInstance(typeof(ShellViewModel), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { new string[0] }, null);
        }

        private static JObject Account(string user)
        {
            return JObject.Parse(File.ReadAllText(LoginTests.DataFile))["accounts"].Children<JObject>().Single(a => (string)a["username"] == user);
        }

        private static bool WaitFor(Func<bool> condition)
        {
            return Poll.Await(() => condition() ? "yes" : null) != null;
        }

        [Fact]
        public void RememberedAccountIsSignedInAgainAtStart()
        {
            ShellViewModel first = Start();
            // The account signed in with Apple once: a password sign-in is not taken for Apple's at the next start.
            new Util().WriteUserServerProfile("ISAPPLEACCOUNT", "1", "remember-user");
            first.LoginVM.IsRememberMeChecked = true;
            first.LoginVM.Login("remember-user", "remember-pass").Wait();
            Assert.False(first.IsLoginVisible);
            try
            {
                ShellViewModel next = Start(keepRemembered: true);

                Assert.True(WaitFor(() => !next.IsLoginVisible));
                Assert.Equal("remember-user", next.LoginVM.UserName);
                Assert.True(next.IsBackupTabSelected);
            }
            finally
            {
                Start();
            }
        }

        [Fact]
        public void ActivityLogStartOpensTheActivityLogOnThatSetsRows()
        {
            var service = app::BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance;
            // What App.OnStartup makes of the start argument "activitylogWork".
            service.IsSchedulerLaunchedFromTray = true;
            service.ActivityLogsSelectedBackupsetName = "Work";
            try
            {
                ShellViewModel shell = Start();
                shell.LoginVM.Login("remember-user", "remember-pass").Wait();
                Assert.True(shell.IsActivityLogTabSelected);

                // Two runs' summaries, as WriteLog writes them when a job ends.
                Util util = new Util();
                util.WriteToXMLFile(DateTime.Now, DateTime.Now, "remember-user", "work-run", 0, 1, 1, 0, 0, "backup", details: "Work");
                util.WriteToXMLFile(DateTime.Now, DateTime.Now, "remember-user", "home-run", 0, 1, 1, 0, 0, "backup", details: "Home");
                var log = new app::BriveDor.ViewModels.ActivityLog.ActivityLogViewModel();
                log.Reload();
                Assert.Equal(new[] { "Work" }, log.Logs.Select(r => r.BackupSetName).Distinct().ToArray());
                // The filter is that start's: the next reload (e.g. after a Backup Now of another set) lists every set.
                log.Reload();
                Assert.Contains("Home", log.Logs.Select(r => r.BackupSetName));
            }
            finally
            {
                service.IsSchedulerLaunchedFromTray = false;
                service.ActivityLogsSelectedBackupsetName = null;
            }
        }

        [Fact]
        public void NewOwnKeyIsSentToTheServerWithItsConfirmation()
        {
            ShellViewModel shell = Start();
            shell.LoginVM.UserName = "newkey-user";
            shell.LoginVM.Login(shell.LoginVM.UserName, "newkey-pass").Wait();
            Assert.True(shell.LoginVM.IsNewPrivateKeyRequired);

            // The key box and its confirmation box, as SubmitPrivateKeyCommand reads them.
            shell.LoginVM.SubmitPrivateKey("own-key-24", "own-key-24").Wait();

            Assert.False(shell.IsLoginVisible);
            Assert.Equal("PRIVATE", (string)Account("newkey-user")["configtype"]);
        }

        [Fact]
        public void TwoStepAccountIsAskedItsCodeAndAWrongCodeKeepsTheLogin()
        {
            ShellViewModel shell = Start();
            string askedMail = null;
            // The verification window: the user types a wrong code, which its view model checks.
            shell.OTPWindowOpenReceived += (mail, otpType) =>
            {
                askedMail = mail;
                return new app::BriveDor.ViewModels.Utility.TwoFAServerCallHelper().Validate2FAEnable("wrong!", otpType);
            };

            shell.LoginVM.Login("twofa-user", "twofa-pass").Wait();

            Assert.Equal("twofa@example.com", askedMail);
            Assert.True(shell.IsLoginVisible);
            Assert.Equal(LocalizationUtility.GetLocalizationString("LBL_ERROR_2FA"), shell.LoginVM.ErrorMessage);
            Assert.Equal(1, (int)Account("twofa-user")["twofa_attempts"]);
        }

        [Fact]
        public void SignInWithAppleGoesToApple()
        {
            ShellViewModel shell = Start();
            FieldInfo current = typeof(LoginViewModel).GetField("currentLogin", BindingFlags.NonPublic | BindingFlags.Instance);

            shell.LoginVM.AppleSignInCommand.Execute(null);
            object login = Poll.Await(() => current.GetValue(shell.LoginVM) as ThirdPartySignIn);
            // The provider's page: apple-user has only Apple linked.
            SsoSignInTests.SignInAtBrowser(login, "?username=apple-user");
            EventWaitHandle webLaunch = EventWaitHandle.OpenExisting("Global\\" + ClientConstants.APPGUID + Util.StripSpecialChars(Environment.UserName) + "WebLaunch");

            // Signalled until the sign-in ends: ThirdPartySignIn clears the event after opening the link, then waits.
            Assert.True(WaitFor(() => webLaunch.Set() && !shell.IsLoginVisible));
            string apple = string.Empty;
            new Util().ReadUserServerProfile("apple-user", "ISAPPLEACCOUNT", ref apple);
            Assert.Equal("1", apple);
        }

        [Fact]
        public void CompletedSignInStartsTheFirstLoginAndDeviceStep()
        {
            ShellViewModel shell = Start();
            // The account's first sign-in on this computer (the data folder outlives a run).
            new Util().WriteUserServerProfile("FirstLogin", "0", "newpc-user");
            int defaultSetRequests = 0;
            app::BriveDor.ViewModels.ViewModelServices.ViewModelService.FirstLoginHandler count = () => defaultSetRequests++;
            app::BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.DefaultBackupsetCreation += count;
            try
            {
                shell.LoginVM.Login("newpc-user", "newpc-pass").Wait();
            }
            finally
            {
                app::BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.DefaultBackupsetCreation -= count;
            }

            // LoginBase.CommonThreadStart: first login (the default backup set), then the device step.
            // The device step itself (DeviceRegistration) reads the WPF restore view model and runs on Windows only.
            string firstLogin = string.Empty;
            new Util().ReadUserServerProfile("newpc-user", "FirstLogin", ref firstLogin);
            Assert.False(shell.IsLoginVisible);
            Assert.Equal(1, defaultSetRequests);
            Assert.Equal("1", firstLogin);
        }

        [Fact]
        public void LogOffBringsBackTheLoginWithItsMessage()
        {
            ShellViewModel shell = Start();
            shell.LoginVM.Login("gone-user", "gone-pass").Wait();
            Assert.False(shell.IsLoginVisible);

            // This computer was removed from the account: the app logs off, as its backup and device steps do.
            Type logout = typeof(ShellViewModel).Assembly.GetType("BriveDor.ViewModels.LoginProcess.Logout");
            logout.GetMethod("LogOffFromAccount").Invoke(Activator.CreateInstance(logout, true), new[] { Enum.Parse(logout.GetNestedType("LogOffAccountReason"), "CloudDelete") });

            Assert.True(shell.IsLoginVisible);
            Assert.NotEmpty(shell.LoginVM.ErrorMessage);
            Assert.Equal(app::BriveDor.ViewModels.ViewModelServices.ViewModelService.Instance.LogoutErrorMessage, shell.LoginVM.ErrorMessage);
            Assert.False(app::Client.Utility.UserDetails.GetUserDetailsObj().bLogedin);
        }
    }
}
