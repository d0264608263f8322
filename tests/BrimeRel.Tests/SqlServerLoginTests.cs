/*
 * Starts a TDS server from a temporary folder that holds one login, a one-database catalog and a
 * data file, then sends SQL sign-in requests through ServiceRepliesTests.Ask against its port. The
 * right password must return the database list with its size, and a wrong one must come back
 * unsuccessful with an empty name list. The server is stopped and its folder deleted whether or
 * not the asserts pass.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.TCP;
using SqlServerHost;
using Xunit;

namespace BrimeRel.Tests
{
    /// <summary>
    /// The service's job "sign in to SQL Server and list what can be backed up" (AdvMonitor's
    /// SQLLoginCommand handler, through SQLInstance) against the SQL Server stand-in.
    /// </summary>
    public class SqlServerLoginTests
    {
        [Fact]
        public void SqlLoginListsTheDatabasesOnlyWithTheRightPassword()
        {
            string dir = Path.Combine(Path.GetTempPath(), "sqlhost-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "logins.txt"), "sa=Secret1\n");
            File.WriteAllText(Path.Combine(dir, "catalog.txt"), "database|Sales|FULL|ONLINE|Sales.mdf|Sales_log.ldf\n");
            File.WriteAllBytes(Path.Combine(dir, "Sales.mdf"), new byte[3 * 8192]);
            TdsServer server = TdsServer.Start(0, dir);
            try
            {
                // Host and port are joined by a comma, the SQL Server data-source form, using the
                // port the server reports after Start was given 0.
                string dataSource = "127.0.0.1," + server.Port;
                AdvanceBackupResponse signedIn = ServiceRepliesTests.Ask(new SQLLoginCommand("sa", "Secret1", dataSource), AdvanceCommands.GetDatabaseList);
                Assert.True(signedIn.IsSuccess);
                Assert.Equal(new[] { "Sales" }, signedIn.SimpleDBList);
                // The data file written above is 3 × 8192 = 24576 bytes, which the reply reports
                // as "24" KB.
                Assert.Equal("24", ((List<DatabaseDetail>)signedIn.Response).Single().Size);   // KB

                AdvanceBackupResponse refused = ServiceRepliesTests.Ask(new SQLLoginCommand("sa", "wrong", dataSource), AdvanceCommands.GetDatabaseList);
                Assert.False(refused.IsSuccess);
                Assert.Empty(refused.SimpleDBList);
            }
            finally
            {
                server.Stop();
                Directory.Delete(dir, true);
            }
        }
    }
}
