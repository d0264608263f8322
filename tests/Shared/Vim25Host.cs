using System;
using System.IO;
using System.Linq;

/// <summary>A host of stubs/Vim25 under a fresh root folder: root/password, VM web01 with one disk.</summary>
internal static class Vim25Host
{
    /// <summary>Points the stand-in at root and seeds 127.0.0.1 with web01 (its .vmx lines besides the disk and power state); gives web01's disk path.</summary>
    public static string Create(string root, params string[] vmx)
    {
        Environment.SetEnvironmentVariable("VIM25_STANDIN_ROOT", root);
        string host = Path.Combine(root, "127.0.0.1");
        string vmDir = Path.Combine(host, "datastores", "datastore1", "web01");
        Directory.CreateDirectory(vmDir);
        File.WriteAllLines(Path.Combine(host, "host.ini"), new[] { "user=root", "password=secret", "name=VMware ESXi", "version=7.0.3", "apiType=HostAgent" });
        File.WriteAllLines(Path.Combine(vmDir, "web01.vmx"), new[] { "displayName = \"web01\"" }.Concat(vmx).Concat(new[] { "powerState = \"poweredOn\"", "scsi0:0.fileName = \"web01.vmdk\"" }));
        return Path.Combine(vmDir, "web01.vmdk");
    }
}
