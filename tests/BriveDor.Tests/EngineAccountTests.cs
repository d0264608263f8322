using System;
using System.IO;
using BriveDor.ViewModels.Utility;
using IDComponent.Utility;

namespace BriveDor.Tests
{
    /// <summary>
    /// A fresh account of the engine stand-in (its root in IDEVSUTIL_ACCOUNT_ROOT, the account under
    /// &lt;root&gt;/&lt;user&gt;), signed in as the main app's user; the ini's previous user is put back after.
    /// </summary>
    public abstract class EngineAccountTests : IDisposable
    {
        protected readonly string user, root;
        protected readonly Util util = new Util();
        private readonly string previousUser = string.Empty;

        protected EngineAccountTests(string prefix)
        {
            user = prefix + Guid.NewGuid().ToString("N").Substring(0, 8);
            root = Path.Combine(Path.GetTempPath(), "brivedor-" + prefix + "-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", root);
            util.ReadUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", ref previousUser);
            util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", user);
            CurrentUserData.Username = user;
            CurrentUserData.Password = "secret";
        }

        public virtual void Dispose()
        {
            util.WriteUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, util.ELMERAIDRIVE, "UserName", previousUser);
            try { Directory.Delete(root, true); } catch (IOException) { }
        }
    }
}
