/*
 * Builds a folder tree in a temp directory, points SHAREPOINT_FARM at it, and checks that the
 * SharePoint backup tab turns it into a web application, site and list tree. Dispose clears the
 * variable and deletes the folder, ignoring IOException.
 */
using System;
using System.IO;
using System.Linq;
using BriveDor.ViewModels.ServerBackup;
using BriveDor.ViewModels.ServerBackup.MS_SharePoint;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// The SharePoint backup tab lists what the farm holds (MSSharePointControlViewModel →
    /// ConfigureMSSharePointBackupSetControls) as the tree the view shows, each node knowing its path.
    /// </summary>
    public class SharePointBackupTests : IDisposable
    {
        private readonly string farm = Path.Combine(Path.GetTempPath(), "sp-farm-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", null);
            try { Directory.Delete(farm, true); } catch (IOException) { }
        }

        [Fact]
        public void BackupTabListsTheFarmsWebApplicationsSitesAndLists()
        {
            // Intranet becomes the web application, HR a site, and the file Documents a list: one
            // node per level.
            Directory.CreateDirectory(Path.Combine(farm, "Intranet", "HR"));
            File.WriteAllText(Path.Combine(farm, "Intranet", "HR", "Documents"), "doc");
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", farm);

            MSSharePointServerBackupViewModel vm = new MSSharePointServerBackupViewModel();
            vm.ConfigureMSSharePointBackupSetControls();

            MSSharePointModel webApp = Assert.Single(vm.SharePointWebsites);
            Assert.Equal("Intranet", webApp.Name);
            MSSharePointModel list = webApp.Children.Single().Children.Single();
            Assert.Equal("Documents", list.Name);
            // GetRecursiveParent joins the ancestors' names with '/' and leaves out the node
            // itself. GetRecursivePath wraps every name, from the root down to the node, in Node
            // elements.
            Assert.Equal("Intranet/HR", MSSharePointModel.GetRecursiveParent(list));
            Assert.Equal("<Path><Node>Intranet</Node><Node>HR</Node><Node>Documents</Node></Path>", MSSharePointModel.GetRecursivePath(list));
        }
    }
}
