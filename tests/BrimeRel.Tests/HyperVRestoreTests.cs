using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Hyperv;
using IDComponent.AppResource;
using IDComponent.TCP;
using Xunit;

namespace BrimeRel.Tests
{
    /// <summary>
    /// The main app's Hyper-V restore as its request reaches the service: a VM of the Hyper-V host
    /// stand-in (HYPERV_HOST_DIR), backed up by 013's vm_backup, is restored as itself by the
    /// restore program that the service starts.
    /// </summary>
    public class HyperVRestoreTests : IDisposable
    {
        private readonly string exePath = AppDomain.CurrentDomain.BaseDirectory;
        private readonly string root = Path.Combine(Path.GetTempPath(), "brimerel-hyperv-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HYPERV_HOST_DIR", null);
            File.Delete(Path.Combine(exePath, "IBLocalService.txt"));
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void BackedUpVmIsRestoredAsItselfAndTheResultFileTellsSuccess()
        {
            ResourceDictionary.Resources.FilePath = Path.Combine(exePath, ResourceDictionary.ResourceFileName);
            ResourceDictionary.Resources.LoadResources(1);
            string host = Path.Combine(root, "host"), app = Path.Combine(root, "app"), common = app + "\\IBCOMMON\\";
            string vmid = Guid.NewGuid().ToString().ToUpperInvariant();
            // the host names its disks in Windows form
            string disk = host + "\\" + vmid + "\\web.vhdx", set = root + "\\backup\\web_" + vmid;
            Environment.SetEnvironmentVariable("HYPERV_HOST_DIR", host);
            Directory.CreateDirectory(Path.Combine(host, vmid));
            Directory.CreateDirectory(Path.Combine(app, "IBCOMMON"));
            File.WriteAllBytes(disk, Enumerable.Repeat((byte)7, 128 * 1024).ToArray());
            File.WriteAllLines(Path.Combine(host, vmid, "vm.ini"), new[] { "Name=web", "State=3", "Version=9.0", "Disk=" + disk });
            // as the service's start writes it for the programs beside it
            File.WriteAllText(Path.Combine(exePath, "IBLocalService.txt"), app);
            File.WriteAllText(common + "HypervTotalSize.txt", (128 * 1024).ToString());
            string error = "";
            new vmbackup().vm_backup("web", vmid, set, ref error, new List<string> { "web\b" + vmid });
            Assert.Equal("", error);
            File.WriteAllBytes(disk, new byte[128 * 1024]);

            File.WriteAllText(app + "\\HypervInput.dat", string.Join("\b", "web", vmid, common, "hypvrsttracefile.txt", "hypvrsterrorfile.txt",
                "hypvrststatusfile.txt", "-r", set + "\\", set + "\\IBHypMetadata.xml", ""), Encoding.Unicode);
            new AdvMonitor(app + "\\", exePath).OnClientRequest(this, new HyperVRestoreCommand("\"" + exePath + "\\" + ResourceDictionary.Resources.GetResource("IB_ID_HYPERVBKPEXE") + "\""));

            Assert.Equal("success", Poll.Await(() => File.Exists(common + "hypvrest.txt") ? File.ReadAllText(common + "hypvrest.txt") : null));
            Assert.Equal(7, File.ReadAllBytes(disk)[100 * 1024]);
            Assert.Contains("Name=web", File.ReadAllLines(Path.Combine(host, vmid, "vm.ini")));
        }
    }
}
