using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Client.ClientEVSOperations;
using Client.Utility;
using BriveDor.ViewModels.EVSOperations;
using BriveDor.ViewModels.Utility;
using IDComponent.Utility;
using IDComponent.Wimlib;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// The disk-image (wimlib) restore tree's versions against the engine stand-in. The filling
    /// (RestoreViewModelService.LoadWimVersions) and DeleteVersionsVM reach WPF types that don't load
    /// under Mono, so the test lists the location as their AuthList does, maps it through the same
    /// WimlibConfigHelper.ToVersionList, and deletes through the same Delete call.
    /// </summary>
    public class WimVersionsJobTests : EngineAccountTests
    {
        public WimVersionsJobTests() : base("wv")
        {
        }

        /// <summary>The versions of /pc1 as LoadWimVersions fills WimVersions (AuthList.GetAuthlistData with WimlibLocalTreeview).</summary>
        private Dictionary<string, string> Versions()
        {
            GlobalOperation globalOp = new GlobalOperation();
            globalOp.PrepareOperation(util, "authlist", "Authlist");
            globalOp.sSourcePath = "/pc1";
            globalOp.bIsLocalBackup = globalOp.bIsWimlibBackup = true;
            List<string> folders = new List<string>();
            ExecuteThread thread = new ExecuteThread();
            thread.AuthListOutputReceived += r => { if (Util.GetAttributeValue(" restype=\"", r) == "D") lock (folders) folders.Add(Util.GetAttributeValue(" fname=\"", r)); };
            TaskResults results = Task.Run(() => thread.ThreadInterfaceAsync(globalOp, default(GlobalType.SearchMethods), default(GlobalType.RenameDetail))).Result;
            Assert.True(results.isExecuted, results.errors);
            lock (folders) return WimlibConfigHelper.ToVersionList(folders, ClientConstants.NO_VERSIONS);
        }

        [Fact]
        public void BothVersionsAreListedAndADeletedOneLeavesTheLocationAndTheList()
        {
            long older = new DateTime(2026, 3, 1, 10, 0, 0).Ticks, newer = new DateTime(2026, 4, 1, 10, 0, 0).Ticks;
            foreach (long ticks in new[] { older, newer })
            {
                string wim = Path.Combine(root, user, "data", "pc1", ticks.ToString(), "image.wim");
                Directory.CreateDirectory(Path.GetDirectoryName(wim));
                File.WriteAllText(wim, "image");
            }

            Dictionary<string, string> versions = Versions();
            Assert.Equal(new[] { "2026-04-01 10:00:00", "2026-03-01 10:00:00" }, versions.Keys.ToArray());
            Assert.Equal(older.ToString(), versions["2026-03-01 10:00:00"]);

            // DeleteVersionsVM's delete: the checked version's folder under the server root.
            bool? success = null;
            var delete = new Delete(null, AuthListType.WimlibLocalTreeview);
            delete.RestoreDeleteSuccessEvent += ok => success = ok;
            Task.Run(() => delete.Delete_Function(new List<string> { "/pc1/" + versions["2026-03-01 10:00:00"] }, DeleteType.RestoreDelete)).Wait();

            Assert.True(success);
            Assert.False(Directory.Exists(Path.Combine(root, user, "data", "pc1", older.ToString())));
            Assert.Equal(new[] { "2026-04-01 10:00:00" }, Versions().Keys.ToArray());
        }
    }
}
