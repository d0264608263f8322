extern alias app;
using System;
using System.Reflection;
using System.Threading;
using app::BriveDor.ViewModels.LoginProcess;
using BriveDor.ViewModels.Utility;
using IDComponent.Connect;
using IDComponent.Utility;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// SSO and social sign-in against the web service stand-in started by LoginTests. No browser
    /// opens here: the test plays it (opens the sign-in link the login holds) while the login's
    /// own code fetches the link, waits and exchanges it for the one-time password.
    /// </summary>
    public class SsoSignInTests
    {
        /// <summary>The browser's part: signs in at the link once the login has it.</summary>
        internal static void SignInAtBrowser(object login, string query)
        {
            FieldInfo link = login.GetType().GetField("strServer", BindingFlags.NonPublic | BindingFlags.Instance);
            for (int i = 0; i < 300 && !((string)link.GetValue(login)).StartsWith("https://"); i++)
                Thread.Sleep(100);
            new HttpConnect(null, null).ExecutePost((string)link.GetValue(login), string.Empty, query, false, "GET", out string page, "text/html");
        }

        [Fact]
        public void SsoSignInPollsItsLinkForTheSecretAndSignsInWithIt()
        {
            Assert.NotNull(LoginTests.started);
            SSOLogin login = new SSOLogin("sso-user");
            bool keyAskedForSso = false;
            login.LoginPrivateKeyRequired += (isNew, configure, sso) => keyAskedForSso = isNew && sso;
            new Thread(() => SignInAtBrowser(login, string.Empty)) { IsBackground = true }.Start();

            login.Login();

            // The server took the secret as the password: the new account's key is asked for next.
            Assert.True(keyAskedForSso);
        }

        [Fact]
        public void GoogleSignInExchangesItsSessionWhenASecondStartHandsOver()
        {
            Assert.NotNull(LoginTests.started);
            ThirdPartySignIn login = new ThirdPartySignIn(string.Empty, string.Empty, false, "0");
            bool keyAsked = false;
            login.LoginPrivateKeyRequired += (isNew, configure, sso) => keyAsked = isNew;
            bool ended = false;
            new Thread(() =>
            {
                SignInAtBrowser(login, "?username=sso-user");
                // The provider's page starts the app again with /WebLaunch; App.OnStartup signals this. Signalled until
                // the sign-in ends: ThirdPartySignIn clears the event after opening the link, then waits.
                EventWaitHandle webLaunch = EventWaitHandle.OpenExisting("Global\\" + ClientConstants.APPGUID + Util.StripSpecialChars(Environment.UserName) + "WebLaunch");
                while (!Volatile.Read(ref ended))
                {
                    webLaunch.Set();
                    Thread.Sleep(50);
                }
            }) { IsBackground = true }.Start();

            login.Login();
            Volatile.Write(ref ended, true);

            Assert.True(keyAsked);
            string google = string.Empty;
            new Util().ReadUserServerProfile("sso-user", "ISGOOGLEACCOUNT", ref google);
            Assert.Equal("1", google);
        }

        [Fact]
        public void GoogleSignInOfAnAccountUsedWithAllThreeProvidersCompletes()
        {
            // Signed in with Google before, and flagged for Apple and Microsoft as well.
            GoogleSignInExchangesItsSessionWhenASecondStartHandsOver();
            new Util().WriteUserServerProfile("ISAPPLEACCOUNT", "1", "sso-user");
            new Util().WriteUserServerProfile("ISMICROSOFTACCOUNT", "1", "sso-user");
            ThirdPartySignIn login = new ThirdPartySignIn(string.Empty, string.Empty, false, "0");
            bool completed = false;
            login.LoginCompleted += (ok, user, password, twoFA) => completed = ok;
            bool ended = false;
            new Thread(() =>
            {
                SignInAtBrowser(login, "?username=sso-user");
                EventWaitHandle webLaunch = EventWaitHandle.OpenExisting("Global\\" + ClientConstants.APPGUID + Util.StripSpecialChars(Environment.UserName) + "WebLaunch");
                while (!Volatile.Read(ref ended))
                {
                    webLaunch.Set();
                    Thread.Sleep(50);
                }
            }) { IsBackground = true }.Start();

            login.Login();
            Volatile.Write(ref ended, true);

            Assert.True(completed);
        }
    }
}
