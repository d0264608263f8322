/*
 * Writes an account status and a blocked flag into the user's server profile, then checks
 * VerifyLicense after each change.
 */
using BriveDor.ViewModels.Utility;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.Utility;
using Xunit;

namespace BriveDor.Tests
{
    public class BackupLicenceTests
    {
        /// <summary>Backup now asks VerifyLicense first: an expired, blocked or unknown account is refused; an active one passes.</summary>
        [Fact]
        public void VerifyLicenseRefusesExpiredBlockedAndUnknownAccounts()
        {
            Util util = new Util();
            CurrentUserData.Username = "licence-user";
            util.WriteUserServerProfile("ACCSTATUS", "", "licence-user");
            util.WriteUserServerProfile("ACCBLOCKED", "", "licence-user");
            // An empty status with an empty blocked flag counts as unknown and is refused.
            Assert.False(ViewModelService.Instance.VerifyLicense());

            // Status E is refused.
            util.WriteUserServerProfile("ACCSTATUS", "E", "licence-user");
            Assert.False(ViewModelService.Instance.VerifyLicense());

            util.WriteUserServerProfile("ACCSTATUS", "A", "licence-user");
            util.WriteUserServerProfile("ACCBLOCKED", "y", "licence-user");
            // Status A is still refused while the blocked flag is y; once it is n, VerifyLicense
            // passes.
            Assert.False(ViewModelService.Instance.VerifyLicense());

            util.WriteUserServerProfile("ACCBLOCKED", "n", "licence-user");
            Assert.True(ViewModelService.Instance.VerifyLicense());
        }
    }
}
