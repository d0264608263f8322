using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using BriveDor.ViewModels.ServerBackup.SQLServer;
using IDComponent;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.TCP;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// The SQL Server restore tab (SqlRestoreViewModel): the dumps of the chosen folder are read by the
    /// service and listed from its GetDMPDetails answers; Restore asks for SQL_RESTORE with the list, and
    /// the service's progress and end answers update the rows and unlock restore. The folder picker is
    /// WPF: the test hands the folder on as the picker does.
    /// </summary>
    public class SqlRestoreTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "sqlrst-" + Guid.NewGuid().ToString("N"));
        private TCPCommand restore;

        public SqlRestoreTests()
        {
            RuntimeHelpers.RunClassConstructor(typeof(TCPClientOperationsTests).TypeHandle);
            TCPIP.Instance.MessageReceived += Service;
        }

        public void Dispose()
        {
            TCPIP.Instance.MessageReceived -= Service;
            if (restore != null)
                File.Delete(restore.Contents.Split(new[] { "::" }, StringSplitOptions.None)[2]);
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        /// <summary>The service side: a dump read on the signed-in server, and the restore request kept.</summary>
        private void Service(object sender, TCPMessage message)
        {
            SQLParseDMP parse = message as SQLParseDMP;
            if (parse != null && parse.UserName == "sa" && parse.Password == "secret" && parse.Server == "HOST\\SQLEXPRESS")
                TCPIP.Instance.SendMessage(new AdvanceBackupResponse(AdvanceCommands.GetDMPDetails, true, new DMPDetails { sDMPName = parse.DMPFile, sRstDataBaseName = "[Sales]", sDMPDataPath = "C:\\data\\Sales.mdf", sRstDataPath = "C:\\data\\Sales.mdf" }));
            else if (message is TCPCommand && message.Contents.StartsWith("SQL_RESTORE::"))
                restore = (TCPCommand)message;
        }

        [Fact]
        public void FolderDumpsAreListedAndRestoredUnderTheNewName()
        {
            string dump = Path.Combine(root, "HOST SQLEXPRESS", "Sales", "[Sales].dmp");
            Directory.CreateDirectory(Path.GetDirectoryName(dump));
            File.WriteAllText(dump, "full");
            File.WriteAllText(Path.Combine(root, "HOST SQLEXPRESS", "Sales", "[Sales]_1.dmp"), "differential");
            SynchronizationContext.SetSynchronizationContext(null);   // the answers are handled in order, as on the UI thread
            SqlRestoreViewModel vm = SqlRestoreViewModel.Instance;
            vm.ServerNameRestore = "HOST\\SQLEXPRESS";

            vm.LoadDMPFolder(root, "sa", "secret");
            Assert.True(SpinWait.SpinUntil(() => vm.DMPFiles.Count > 0 && vm.IsRestoreButtonEnabled, 5000));
            Assert.Equal(dump, vm.DMPFiles.Single().FileName);

            vm.SelectedDMPIndex = 0;
            vm.SQLRestoreDatabaseName = "SalesCopy";
            vm.SqlRestoreNowCommand.Execute(null);
            Assert.False(vm.IsRestoreButtonEnabled);
            Assert.True(SpinWait.SpinUntil(() => restore != null, 5000));
            using (Stream stream = File.OpenRead(restore.Contents.Split(new[] { "::" }, StringSplitOptions.None)[2]))
            {
                DMPDetails chosen = ((List<DMPDetails>)new BinaryFormatter().Deserialize(stream)).Single();
                Assert.Equal(dump, chosen.sDMPName);
                Assert.Equal("SalesCopy", chosen.sRstDataBaseName);
            }

            TCPIP.Instance.SendMessage(new ProgressResponse(string.Empty, "PrecopySQL::mDmpName=" + dump + "|sStatus=100%", OpType.RestoreBrivedor, string.Empty, string.Empty));
            TCPIP.Instance.SendMessage(new AdvanceBackupResponse(AdvanceCommands.ProductKeyValidation, true, null));
            Assert.True(SpinWait.SpinUntil(() => vm.IsRestoreButtonEnabled, 5000));
            Assert.Equal("100%", vm.DMPFiles.Single().Status);
        }
    }
}
