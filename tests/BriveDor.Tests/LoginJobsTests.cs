extern alias app;
using System.IO;
using app::BriveDor.ViewModels.LoginProcess;
using IDComponent.AppResource;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Utility;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// Sign-in jobs through the app's own login classes against the web service stand-in started
    /// by LoginTests. LoginViewModel's WPF part (the password box) is not touched: the password
    /// is passed as text, and no shell is given since only failed or unfinished sign-ins use it.
    /// </summary>
    public class LoginJobsTests
    {
        [Fact]
        public void WrongPasswordIsCountedUntilTheLimitBlocksSignIn()
        {
            Assert.NotNull(LoginTests.started);
            Util util = new Util();
            // Sets the stored count under LTRY_ plus the user name to zero, so attempts left over
            // from an earlier run don't shift where the limit falls.
            util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "LTRY_retry-user", "0");
            LoginViewModel login = new LoginViewModel(null);

            // Each of the ten wrong passwords gets the invalid user or password message. The
            // eleventh try has the right password but is still refused, so the block has already
            // been reached by then.
            for (int i = 0; i < 10; i++)
            {
                login.Login("retry-user", "wrong").Wait();
                Assert.Equal(LocalizationUtility.GetLocalizedMessage("MSG_EVS_LOGIN_ERR_INVALID_UID_PWD"), login.ErrorMessage);
            }
            login.Login("retry-user", "retry-pass").Wait();

            Assert.Equal(LocalizationUtility.GetLocalizedMessage("MSG_TOO_MANY_SIGNIN_ATTEMPTS"), login.ErrorMessage);
        }

        [Fact]
        public void CancelledAccountIsToldItIsCancelledAndAnUnreachableServiceIsToldSo()
        {
            Assert.NotNull(LoginTests.started);
            LoginViewModel login = new LoginViewModel(null);

            login.Login("cancelled-user", "cancelled-pass").Wait();

            Assert.Equal(Util.GetMsg(LocalizationUtility.GetLocalizedMessage("MSG_UNABLE_CON_ACCT_CANCEL"), "cancelled-user"), login.ErrorMessage);

            // The same sign-in with the web service's host pointing where nothing listens.
            string shipped = ResourceDictionary.Resources.FilePath, unreachable = Path.Combine(Path.GetTempPath(), "brivedor-unreachable-" + ResourceDictionary.ResourceFileName);
            File.WriteAllText(unreachable, File.ReadAllText(shipped).Replace("127.0.0.1:8081", "127.0.0.1:" + Loopback.FreePort()));
            ResourceDictionary.Resources.FilePath = unreachable;
            ResourceDictionary.Resources.LoadResources();
            try
            {
                login.Login("cancelled-user", "cancelled-pass").Wait();
            }
            finally
            {
                ResourceDictionary.Resources.FilePath = shipped;
                ResourceDictionary.Resources.LoadResources();
            }
            // ErrorMessage still holds the result of the unreachable attempt, because reloading
            // the resources doesn't sign in again.
            Assert.Equal(LocalizationUtility.GetLocalizedMessage("MSG_NO_CONNECTION"), login.ErrorMessage);
        }

        [Fact]
        public void AccountsSharingTheEmailAreOfferedAndTheChosenOneSignsIn()
        {
            Assert.NotNull(LoginTests.started);
            LoginViewModel login = new LoginViewModel(null);

            // An email shared by two accounts stops at the account list instead of finishing the
            // sign-in. SelectAccount then continues as the chosen user.
            login.Login("demo@example.com", "demo-pass").Wait();
            Assert.True(login.IsMultiAccountVisible);
            Assert.Equal(new[] { "demo", "demo2" }, login.MultiUserList);

            login.SelectAccount("demo").Wait();
            // Signed in as demo; its encryption key is asked for next.
            Assert.True(login.IsPrivateKeyVisible);
            Assert.True(login.IsNewPrivateKeyRequired);
        }

        [Fact]
        public void NewAccountSetsItsPrivateKeyAndTheNextLoginUsesIt()
        {
            Assert.NotNull(LoginTests.started);
            // As LoginViewModel wires a login (its shell is WPF): no account list is shown.
            CommonLogin first = new CommonLogin("key-user", "key-pass");
            // Returning false from the multi-user check lets the login go on without showing an
            // account list.
            first.CheckIsMultiUserAccount += () => false;
            bool keyAsked = false, completed = false;
            // The handler keeps the isNew flag, so keyAsked ends up true only when a new key is
            // requested.
            first.LoginPrivateKeyRequired += (isNew, configure, sso) => keyAsked = isNew;
            first.LoginCompleted += (ok, user, password, twoFA) => completed = ok;

            first.Login();
            Assert.True(keyAsked);
            // The final argument false means the typed key is used, and both key fields carry the
            // same value.
            first.AuthenticatePrivateKey("key-user", "key-pass", "my-own-key", "my-own-key", false);
            Assert.True(completed);

            // A fresh login with no key handler completes on its own and reads back the key the
            // first login set.
            CommonLogin next = new CommonLogin("key-user", "key-pass");
            next.CheckIsMultiUserAccount += () => false;
            bool nextCompleted = false;
            next.LoginCompleted += (ok, user, password, twoFA) => nextCompleted = ok;
            next.Login();
            Assert.True(nextCompleted);
            Assert.Equal("my-own-key", next.PrivateKeyValidationObj.PrivateKey);
        }

        [Fact]
        public void PrivateCloudAccountSetsItsKeyAtItsServerAndWebPort()
        {
            Assert.NotNull(LoginTests.started);
            // Its server INI names the local private cloud's server 127.0.0.1 and web port 8081.
            CommonLogin login = new CommonLogin("privatecloud-user", "privatecloud-pass");
            login.CheckIsMultiUserAccount += () => false;
            bool completed = false;
            login.LoginCompleted += (ok, user, password, twoFA) => completed = ok;

            login.Login();
            login.AuthenticatePrivateKey("privatecloud-user", "privatecloud-pass", "cloud-key", "cloud-key", false);

            Assert.True(completed);
            Assert.Equal("cloud-key", login.PrivateKeyValidationObj.PrivateKey);
        }

        [Fact]
        public void ChosenDefaultKeyIsConfiguredAndKept()
        {
            Assert.NotNull(LoginTests.started);
            CommonLogin login = new CommonLogin("default-user", "default-pass");
            login.CheckIsMultiUserAccount += () => false;
            bool completed = false;
            login.LoginCompleted += (ok, user, password, twoFA) => completed = ok;

            login.Login();
            // Empty key fields with the final flag true choose the default key. The login then
            // reports DEFAULTACCOUNT as its key and writes KEYTYPE DEFAULT to the user's server
            // profile.
            login.AuthenticatePrivateKey("default-user", "default-pass", string.Empty, string.Empty, true);

            string keyType = string.Empty;
            new Util().ReadUserServerProfile("default-user", "KEYTYPE", ref keyType);
            Assert.True(completed);
            Assert.Equal("DEFAULTACCOUNT", login.PrivateKeyValidationObj.PrivateKey);
            Assert.Equal("DEFAULT", keyType);
        }
    }
}
