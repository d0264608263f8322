using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Hyperv;
using IDComponent.AppResource;
using IDComponent.TCP;
using IDComponent.Utility;
using Xunit;

namespace BrimeRel.Tests
{
    /// <summary>
    /// The main app's Hyper-V restore as its request reaches the service: a VM of the Hyper-V host
    /// stand-in (HYPERV_HOST_DIR), backed up by Hyperv's vm_backup, is restored as itself or as a new
    /// VM by the restore program that the service starts. The main app's files go in its folder
    /// (Util.GetAppDataPath) and the program finds them through the service's (IBLocalService.txt).
    /// </summary>
    public class HyperVRestoreTests : IDisposable
    {
        private const string Profile = "hvtest";
        private readonly string exePath = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string root = Path.Combine(Path.GetTempPath(), "brimerel-hyperv-" + Guid.NewGuid().ToString("N"));
        private readonly string user = "hv" + Guid.NewGuid().ToString("N").Substring(0, 8), app, common, host, vmid, disk, set;
        private readonly Util util;
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();

        public HyperVRestoreTests()
        {
            ResourceDictionary.Resources.FilePath = Path.Combine(exePath, ResourceDictionary.ResourceFileName);
            ResourceDictionary.Resources.LoadResources(1);
            // the service's folder, as its start writes it for the programs beside it
            object launcher = Activator.CreateInstance(typeof(IDBgLauncher), true);
            string service = (string)typeof(IDBgLauncher).GetMethod("GetAppDataPath", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(launcher, null);
            File.WriteAllText(Path.Combine(exePath, "IBLocalService.txt"), service);
            // a stop left in the service's folder by another run would cancel the backup
            File.Delete(Util.FixPath(service + "sch_term.txt"));
            app = Util.GetAppDataPath();
            common = app + "IBCOMMON\\";
            util = new Util(service, exePath);
            foreach (string file in new[] { common + "ibwin.ini", common + "profiles.txt" })
            {
                saved[file] = File.Exists(Util.FixPath(file)) ? File.ReadAllText(Util.FixPath(file)) : null;
            }
            Util.SetCurrentProfileUser(Profile);
            util.WriteProfileNames();
            util.WriteUserProfile(service + "IBCOMMON\\", "ibwin.ini", Profile, "UserName", user);

            host = Path.Combine(root, "host");
            vmid = Guid.NewGuid().ToString().ToUpperInvariant();
            // the host names its disks in Windows form
            disk = host + "\\" + vmid + "\\web.vhdx";
            set = root + "\\backup\\web_" + vmid;
            Environment.SetEnvironmentVariable("HYPERV_HOST_DIR", host);
            Directory.CreateDirectory(Path.Combine(host, vmid));
            Directory.CreateDirectory(Util.FixPath(common + user));
            File.WriteAllBytes(disk, Enumerable.Repeat((byte)7, 128 * 1024).ToArray());
            File.WriteAllLines(Path.Combine(host, vmid, "vm.ini"), new[] { "Name=web", "State=3", "Version=9.0", "Disk=" + disk });
            File.WriteAllText(common + "HypervTotalSize.txt", (128 * 1024).ToString());
            string error = "";
            new vmbackup().vm_backup("web", vmid, set, ref error, new List<string> { "web\b" + vmid });
            Assert.Equal("", error);
            File.WriteAllBytes(disk, new byte[128 * 1024]);
        }

        public void Dispose()
        {
            // the service's restore task looks for the result file before it ends: not to be deleted before that
            Poll.Await(() => ServerOperationsManager.Instance.IsBackupRestoreRunning() ? null : "");
            Environment.SetEnvironmentVariable("HYPERV_HOST_DIR", null);
            File.Delete(Path.Combine(exePath, "IBLocalService.txt"));
            foreach (var file in saved)
            {
                if (file.Value == null) File.Delete(Util.FixPath(file.Key)); else File.WriteAllText(Util.FixPath(file.Key), file.Value);
            }
            foreach (string file in new[] { app + "HypervInput.dat", common + "hypvrest.txt", common + "HypervTotalSize.txt" }) { File.Delete(Util.FixPath(file)); }
            try { Directory.Delete(Util.FixPath(common + user), true); Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>As the main app starts it: HypervInput.dat, then the command from its profile; gives hypvrest.txt.</summary>
        private string RestoreThroughService()
        {
            File.WriteAllText(string.Format(@"{0}\{1}", app, "HypervInput.dat"), string.Join("\b", "web", vmid, common, "hypvrsttracefile.txt", "hypvrsterrorfile.txt",
                "hypvrststatusfile.txt", "-r", set + "\\", set + "\\IBHypMetadata.xml", ""), Encoding.Unicode);
            string service = File.ReadAllText(Path.Combine(exePath, "IBLocalService.txt"));
            new AdvMonitor(service, exePath).OnClientRequest(this, new HyperVRestoreCommand("\"" + exePath + "\\" + ResourceDictionary.Resources.GetResource("IB_ID_HYPERVBKPEXE") + "\"") { ProfileName = Profile });
            Func<string> result = () => File.Exists(common + "hypvrest.txt") ? File.ReadAllText(common + "hypvrest.txt") : null;
            // a new VM's import is polled every 2 s: up to twice Poll's ten seconds on a busy machine
            return Poll.Await(result) ?? Poll.Await(result);
        }

        [Fact]
        public void BackedUpVmIsRestoredAsItselfAndTheResultFileTellsSuccess()
        {
            Assert.Equal("success", RestoreThroughService());
            Assert.Equal(7, File.ReadAllBytes(disk)[100 * 1024]);
            Assert.Contains("Name=web", File.ReadAllLines(Path.Combine(host, vmid, "vm.ini")));
        }

        [Fact]
        public void NewVmChoiceRegistersACopyUnderTheNewNameAndLeavesTheVmAlone()
        {
            // as the main app writes the same-or-new choice for its user
            string ini = common + user + "\\hyper_restore_streaming.ini";
            util.WritePrivateProfileString("Streaming", "OverwriteExistingVMs", false.ToString(), ini);
            util.WritePrivateProfileString("SelectedVM", Util.EncodeIniToken("web_" + vmid), Util.EncodeIniToken("web=copy"), ini);

            Assert.Equal("success", RestoreThroughService());
            string[] copy = Directory.GetDirectories(host).Where(d => d != Path.Combine(host, vmid) && File.Exists(Path.Combine(d, "vm.ini")))
                .Select(d => File.ReadAllLines(Path.Combine(d, "vm.ini"))).Single();
            Assert.Contains("Name=web=copy", copy);
            Assert.Equal(7, File.ReadAllBytes(copy.First(l => l.StartsWith("Disk=")).Substring(5))[100 * 1024]);
            Assert.Contains("Name=web", File.ReadAllLines(Path.Combine(host, vmid, "vm.ini")));
            Assert.Equal(0, File.ReadAllBytes(disk)[100 * 1024]);
        }

        [Fact]
        public void RestoreProgramThatDoesNotStartStillLeavesAFailedResultFile()
        {
            string service = File.ReadAllText(Path.Combine(exePath, "IBLocalService.txt"));
            new AdvMonitor(service, exePath).OnClientRequest(this, new HyperVRestoreCommand("\"" + exePath + "\\missing_hypervbkp.exe\"") { ProfileName = Profile });
            Assert.StartsWith("failed::", Poll.Await(() => File.Exists(common + "hypvrest.txt") ? File.ReadAllText(common + "hypvrest.txt") : null));
        }
    }
}
