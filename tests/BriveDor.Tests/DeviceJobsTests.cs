extern alias app;
using System;
using System.IO;
using System.Linq;
using app::BriveDor.ViewModels.LoginProcess;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.Utility;
using IDComponent.BackupRestore;
using IDComponent.Utility;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// Registering this computer after sign-in, against the web service stand-in started by
    /// LoginTests. DeviceRegistration and the adopt-PC view models reach WPF types (the restore
    /// view model, RelayCommand&lt;Window&gt;) that don't load under Mono, so the tests call the
    /// bucket calls they make (BucketManagement), in the same form.
    /// </summary>
    public class DeviceJobsTests
    {
        /// <summary>Signs in through the app's login with the default key, as a user does on the login screen.</summary>
        private static void SignIn(string user, string password)
        {
            Assert.NotNull(LoginTests.started);
            CommonLogin login = new CommonLogin(user, password);
            login.CheckIsMultiUserAccount += () => false;
            login.Login();
            login.AuthenticatePrivateKey(user, password, string.Empty, string.Empty, true);
        }

        private static JObject Bucket(string owner)
        {
            return JObject.Parse(File.ReadAllText(LoginTests.DataFile))["buckets"].Children<JObject>().Last(b => (string)b["owner"] == owner);
        }

        [Fact]
        public void NewBackupLocationIsCreatedLinkedAndListed()
        {
            SignIn("device-user", "device-pass");
            Util util = new Util();

            // As DeviceRegistration.RequestForNewBucket does when the account has no computer yet.
            bool created = new BucketManagement("device-user").CreateNewBucket_API("device-user", util.GetCompName("device-user"), Util.GetOperatingSystem(), "device-user", out BucketInfo info, out BucketCreationError error);
            // The device list on the next login, as DeviceRegistration.GetDeviceList asks the engine for it.
            CurrentUserData.Username = "device-user";
            CurrentUserData.Password = "device-pass";
            Environment.SetEnvironmentVariable("IDEVSUTIL_DEVICES", LoginTests.DataFile);
            UtilDedup.Instance.IsDedupServer = true;
            try
            {
                ComboBoxItemDeviceID listed = Assert.Single(new RestorePCDetails(AuthListType.OnlineTreeview).GetDeviceList().Result);

                Assert.True(created);
                Assert.True(listed.IsDesktopBucket);
                Assert.Equal(listed.DeviceID, util.GetDeviceInfo("device-user").DeviceID);
                Assert.Equal(listed.ServerRoot, util.GetDeviceInfo("device-user").ServerRoot);
            }
            finally
            {
                UtilDedup.Instance.IsDedupServer = false;
            }
        }

        [Fact]
        public void ReplacingAnExistingComputerAdoptsItsBackupLocation()
        {
            SignIn("adopt-user", "adopt-pass");
            Util util = new Util();
            string thisComputer = util.GetCompName("adopt-user");

            // As AdoptPCViewModel.AdoptPCLocation does for the computer picked in the list.
            bool adopted = new BucketManagement("adopt-user").AdoptPC("adopt-user", "5c0b14b5z", "/adopt-user/1", thisComputer, Util.GetOperatingSystem(), "adopt-user", out BucketInfo info, out BucketCreationError error);

            Assert.True(adopted);
            Assert.Equal("5c0b14b5z", util.GetDeviceInfo("adopt-user").DeviceID);
            Assert.Equal(thisComputer.ToUpperInvariant(), (string)Bucket("adopt-user")["nick_name"]);
        }

        [Fact]
        public void NameTakenInTheAccountIsRefusedAndTheRenamedComputerIsCreated()
        {
            SignIn("rename-user", "rename-pass");
            Util util = new Util();
            BucketManagement buckets = new BucketManagement("rename-user");

            // As AdoptPCRenameViewModel.CreateNewLocation does with the name typed on the rename screen.
            bool taken = buckets.CreateNewBucket_API("rename-user", "HOME-PC", Util.GetOperatingSystem(), "rename-user", out BucketInfo none, out BucketCreationError clash);
            bool created = buckets.CreateNewBucket_API("rename-user", "STUDY-PC", Util.GetOperatingSystem(), "rename-user", out BucketInfo info, out BucketCreationError error);

            Assert.False(taken);
            Assert.Equal(BucketCreationError.Duplicate, clash);
            Assert.True(created);
            Assert.Equal("STUDY-PC", info.NickName);
            Assert.Equal(util.AppendDeviceId(info.DeviceId), util.GetDeviceInfo("rename-user").DeviceID);
        }
    }
}
