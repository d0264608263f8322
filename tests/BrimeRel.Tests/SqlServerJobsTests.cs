/*
 * Runs the service's SQL Server jobs against a TdsServer that each test starts on an OS-chosen
 * port. Its data folder holds one login, a one-database catalog and an 8 KB Sales.mdf. Backup
 * writes the advanced command file, calls AdvMonitor's non-public StartAdvBackup, then reads the
 * outcome from the Sqldb.ini kept under bkp\Source\Sales. The restore test joins
 * AdvMonitor.OnClientRequest to the TCP service and gathers the client's replies in a locked list
 * that Await polls. The other tests save a SQL backup set, run it through ApplicationCommandRunner
 * or the scheduler, and look for the [Sales].dmp dump.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using IDComponent;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.AppResource;
using IDComponent.TCP;
using IDComponent.Utility;
using SqlServerHost;
using Xunit;

namespace BrimeRel.Tests
{
    /// <summary>
    /// The service's SQL Server backup job (advanced command file, SQLDetails running id_sqlbackup) and the SQL
    /// screen's restore requests (SQLParseDMP, then SQL_RESTORE), against the SQL Server stand-in.
    /// </summary>
    public class SqlServerJobsTests : ServiceAppFolder
    {
        /// <summary>
        /// pathFile sits beside the test binaries rather than under root, so the constructor writes
        /// it for every test and Dispose deletes it; bkp and data live under the base class's root.
        /// </summary>
        private readonly string bkp, data, pathFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IBLocalAppPath.txt");
        private readonly TdsServer server;
        /// <summary>
        /// Filled from TCP client callbacks and read by Await on the test thread, so both sides
        /// lock on the list itself.
        /// </summary>
        private readonly List<TCPMessage> received = new List<TCPMessage>();

        private string Source { get { return "127.0.0.1," + server.Port; } }

        public SqlServerJobsTests() : base("sqljobs-")
        {
            data = Path.Combine(root, "host");
            bkp = Path.Combine(root, "bkp");
            Directory.CreateDirectory(data);
            Directory.CreateDirectory(bkp);
            // The server reads its logins from logins.txt and its databases from catalog.txt;
            // Sales.mdf is filled with byte 7 so a later restore can be told apart by its content.
            File.WriteAllText(Path.Combine(data, "logins.txt"), "sa=Secret1\n");
            File.WriteAllText(Path.Combine(data, "catalog.txt"), "database|Sales|FULL|ONLINE|Sales.mdf|Sales_log.ldf\n");
            File.WriteAllBytes(Path.Combine(data, "Sales.mdf"), Enumerable.Repeat((byte)7, 8192).ToArray());
            // SQLDetails takes the service's folder (for IBCOMMON\SQLcmd.txt and its result files) from this file beside it
            File.WriteAllText(pathFile, appPath);
            // Port 0 lets the OS pick a free port, read back through server.Port in Source.
            server = TdsServer.Start(0, data);
        }

        public override void Dispose()
        {
            // The server is stopped and pathFile removed before base.Dispose runs.
            server.Stop();
            File.Delete(pathFile);
            base.Dispose();
        }

        /// <summary>Runs the backup job as the main app leaves it in the advanced command file; gives the database's BackupStatus.</summary>
        private string Backup(string password)
        {
            // Fields are joined with backspace characters: source, login, password, backup folder,
            // "inc", an empty field, "false", "SQLSet", and the user with the database after "||".
            string args = Source + "\bsa\b" + password + "\b" + bkp + "\binc\b\bfalse\bSQLSet\b" + User + "||Sales\b";
            // The command file's name comes from the "admadv" resource and it is written as
            // UTF-16: a "1" line, the arguments, the terminate file's name and the server type.
            File.WriteAllText(Path.Combine(appPath, "IBCOMMON", ResourceDictionary.Resources.GetResource("admadv")), "1\n" + args + "\nterm_adv.txt\nSQL Server\n", Encoding.Unicode);
            // StartAdvBackup is non-public, so it is reached by reflection on a fresh AdvMonitor;
            // the status is read as soon as Invoke returns.
            typeof(AdvMonitor).GetMethod("StartAdvBackup", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new AdvMonitor(appPath, exePath), null);
            string status = string.Empty;
            // The job records its outcome in Sqldb.ini inside the database's own folder,
            // bkp\Source\Sales.
            util.ReadUserProfile(bkp + "\\" + Source + "\\Sales\\", "Sqldb.ini", "Backup", "BackupStatus", ref status);
            return status;
        }

        private T Await<T>(Func<T, bool> match) where T : TCPMessage
        {
            // found scans the collected replies under the lock for the first of type T that
            // matches; if the first Poll.Await returns null, a second one gives the reply more
            // time.
            Func<T> found = () => { lock (received) return received.OfType<T>().FirstOrDefault(match); };
            return Poll.Await(found) ?? Poll.Await(found);
        }

        [Fact]
        public void BackedUpDatabaseIsRestoredWithItsLogBackupUnderANewName()
        {
            // The first run is the full backup.
            Assert.Equal("Success", Backup("Secret1"));
            // the job file holds the password in plain text: the full backup deletes it once the tool has run
            Assert.False(File.Exists(Util.FixPath(appPath + "IBCOMMON\\SQLcmd.txt")));
            // the incremental job's next run is a log backup (into Sales.linc beside the full dump), restored after it
            File.WriteAllBytes(Path.Combine(data, "Sales.mdf"), Enumerable.Repeat((byte)8, 8192).ToArray());
            // This second run, after Sales.mdf was rewritten with byte 8, is the log backup; the
            // restore below must apply it to yield 8.
            Assert.Equal("Success", Backup("Secret1"));
            // The dump is named after the database in square brackets.
            string dump = Util.FixPath(bkp + "\\" + Source + "\\Sales\\[Sales].dmp");
            Assert.True(File.Exists(dump));

            // Binding a listener to port 0 and stopping it yields an OS-chosen port, which
            // TCPServer.Port hands to the service started next.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            TCPServer.Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            TCPIP.Instance.Start();
            // Requests reaching the service go to a new AdvMonitor's OnClientRequest; replies
            // reaching the client are only recorded for Await.
            MessageReceivedEventHandler service = new AdvMonitor(appPath, exePath).OnClientRequest;
            MessageReceivedEventHandler client = (sender, message) => { lock (received) received.Add(message); };
            TCPIP.Instance.MessageReceived += service;
            TCPClientWrapper.Instance.MessageReceived += client;
            try
            {
                // SQLParseDMP carries the login, source and dump path; the answer is an
                // AdvanceBackupResponse of type GetDMPDetails.
                TCPClientWrapper.Instance.SendMessage(new SQLParseDMP("sa", "Secret1", Source, dump, string.Empty));
                DMPDetails details = (DMPDetails)Await<AdvanceBackupResponse>(r => r.CommandType == AdvanceCommands.GetDMPDetails).Response;
                Assert.Equal("[Sales]", details.sRstDataBaseName);

                // as the screen keeps a dump given another name and folder, and asks for its restore
                string folder = Path.Combine(root, "restored");
                Directory.CreateDirectory(folder);
                // Renaming the database and pointing both data and log paths at folder, each with
                // a trailing separator, makes the restore create SalesCopy next to Sales.
                details.sRstDataBaseName = "SalesCopy";
                details.sRstDataPath = details.sRstLogPath = folder + "\\";
                // The service reads the details from a BinaryFormatter list at this path, which
                // the SQL_RESTORE command names after the user.
                string list = appPath + "IBCOMMON\\dmpDetailsList.bin";
                using (Stream stream = File.Create(Util.FixPath(list)))
                    new BinaryFormatter().Serialize(stream, new List<DMPDetails> { details });
                TCPClientWrapper.Instance.SendMessage(new TCPCommand(Commands.ExecCommand, "SQL_RESTORE::" + User + "::" + list));

                // The restore first answers with a product-key check, then reports progress,
                // ending with a 100% PrecopySQL message that names the dump.
                Assert.True(Await<AdvanceBackupResponse>(r => r.CommandType == AdvanceCommands.ProductKeyValidation).IsSuccess);
                Assert.NotNull(Await<ProgressResponse>(p => p.OpType == OpType.RestoreBrivedor && p.Contents == "PrecopySQL::mDmpName=" + dump + "|sStatus=100%"));
                // Byte 8 at offset 100 shows the log backup's data reached the restored copy, not
                // only the full dump's 7s.
                Assert.Equal(8, File.ReadAllBytes(Path.Combine(folder, "SalesCopy.mdf"))[100]);
            }
            finally
            {
                // Both handlers are removed and the service stopped even when an assertion fails,
                // so later tests start without them.
                TCPClientWrapper.Instance.MessageReceived -= client;
                TCPIP.Instance.MessageReceived -= service;
                ServiceRepliesTests.StopService();
            }
            // The database list is asked for after the service stops; names are sorted so the
            // comparison ignores order.
            AdvanceBackupResponse listed = ServiceRepliesTests.Ask(new SQLLoginCommand("sa", "Secret1", Source), AdvanceCommands.GetDatabaseList);
            Assert.Equal(new[] { "Sales", "SalesCopy" }, listed.SimpleDBList.OrderBy(n => n));
        }

        [Fact]
        public void SqlSetOfTheBackupTabIsBackedUpWhenTheServiceIsAskedForIt()
        {
            // saved as the main app's SqlBackupViewModel.BackupNow saves it, all databases ticked, then asked for as ServerBackupViewModel asks
            string setName = Constants.SQL_BKPSET + "(" + Source + ")[Local]";
            // The "[Local]" suffix together with bkp as the local path gives the set whose dump
            // this test expects under bkp.
            Assert.True(util.WriteSQLBackupsetContent(User, setName, Source, "sa", "Secret1", bkp, "inc", true, new List<string> { "Sales" }));
            GlobalType.StructParams sp = new GlobalType.StructParams { sUsername = User, sBksetName = setName, sBksetFile = "-", sDestination = bkp };
            // StartBackupSet is run directly on a new ApplicationCommandRunner; these tests treat
            // a Result of false as success and show Errors otherwise.
            BackupRestoreResult result = new ApplicationCommandRunner(appPath, exePath).Run(Profile, new ApplicationCommand("MAINUI", ApplicationCommands.StartBackupSet, new CommandBuilder(sp).ToString(), 1, User, setName));
            Assert.False(result.Result, result.Errors);
            // After the run the dump exists under bkp\Source\Sales, and the set has been saved
            // again with its password reading back as Secret1.
            Assert.True(File.Exists(Util.FixPath(bkp + "\\" + Source + "\\Sales\\[Sales].dmp")));
            // the job saved the set again with the server's databases, its password encrypted as it reads it back
            Assert.Equal("Secret1", util.GetSQLBackupsetContent(User, setName)["Password"]);
        }

        [Fact]
        public void ScheduledSqlSetIsDumpedToTheLocalPathItKeeps()
        {
            string setName = Constants.SQL_BKPSET + "(" + Source + ")[Local]";
            Assert.True(util.WriteSQLBackupsetContent(User, setName, Source, "sa", "Secret1", bkp, "inc", false, new List<string> { "Sales" }));
            IDComponent.Scheduler.SchBackup sch = new IDComponent.Scheduler.SchBackup(appPath, exePath);
            // IMMEDIATE makes the set due at once, so LoadSchData finds it and ExecuteSchBackup
            // runs it.
            sch.WriteSchData(new GlobalType.Scheduledval { BackupsetName = setName, ScheduledForDay = IDComponent.Scheduler.SchBackup.IMMEDIATE }, User, false, false, false);
            GlobalType.Scheduledval due = new GlobalType.Scheduledval();
            int status = 0;
            Assert.True(sch.LoadSchData(ref due, false, false, false, ref status));
            // the job runner, joined as IDBgLauncher.CreateClient joins it
            TCPIP.Instance.ApplicationCommandProcessor = new ApplicationCommandRunner(appPath, exePath).Run;
            try
            {
                sch.ExecuteSchBackup("Service", Profile, "backup", 100, false);
            }
            finally
            {
                TCPIP.Instance.ApplicationCommandProcessor = null;
            }
            Assert.True(File.Exists(Util.FixPath(bkp + "\\" + Source + "\\Sales\\[Sales].dmp")));
        }

        [Fact]
        public void OnlineSqlSetIsDumpedAndTheDumpLandsInTheAccount()
        {
            // the SQL tab's default: no local path, no destination
            Environment.SetEnvironmentVariable("IDEVSUTIL_ACCOUNT_ROOT", Path.Combine(root, "account"));
            // Without "[Local]" and with an empty local path this is the online set.
            string setName = Constants.SQL_BKPSET + "(" + Source + ")";
            Assert.True(util.WriteSQLBackupsetContent(User, setName, Source, "sa", "Secret1", string.Empty, "inc", false, new List<string> { "Sales" }));
            GlobalType.StructParams sp = new GlobalType.StructParams { sUsername = User, sBksetName = setName, sBksetFile = "-" };
            BackupRestoreResult result = new ApplicationCommandRunner(appPath, exePath).Run(Profile, new ApplicationCommand("MAINUI", ApplicationCommands.StartBackupSet, new CommandBuilder(sp).ToString(), 1, User, setName));
            Assert.False(result.Result, result.Errors);
            // The dump must appear exactly once anywhere under the account root set above.
            Assert.Single(Directory.GetFiles(Path.Combine(root, "account"), "[Sales].dmp", SearchOption.AllDirectories));
        }

        [Fact]
        public void DatabaseNamedInOtherCaseByTheServerKeepsItsDetailsInItsOwnIni()
        {
            // the server now names the set's database in capitals, and lists another database after it
            File.WriteAllText(Path.Combine(data, "catalog.txt"), "database|SALES|FULL|ONLINE|Sales.mdf|Sales_log.ldf\ndatabase|Archive|SIMPLE|ONLINE|Archive.mdf|Archive_log.ldf\n");
            // With SALES in capitals in the catalog, the set's Sales still backs up.
            Assert.Equal("Success", Backup("Secret1"));
            // Archive, though listed by the server, is not in the set and gets no Sqldb.ini of its
            // own.
            Assert.False(File.Exists(Util.FixPath(bkp + "\\" + Source + "\\Archive\\Sqldb.ini")));
        }

        [Fact]
        public void WrongPasswordFailsTheBackupThroughTheErrorFile()
        {
            // "wrong" is not the login's Secret1.
            Assert.Equal("Failure", Backup("wrong"));
            Assert.NotEmpty(File.ReadAllText(Util.FixPath(appPath + "IBCOMMON\\SQLErrorBackupFile.txt")));
            string last = string.Empty;
            // The overall Sqlbackup.ini, in bkp itself, keys the last result by "Source->Sales".
            util.ReadUserProfile(bkp + "\\", "Sqlbackup.ini", Source + "->Sales", "LastBkp", ref last);
            Assert.Equal("Failure", last);
            Assert.False(File.Exists(Util.FixPath(bkp + "\\" + Source + "\\Sales\\[Sales].dmp")));
        }
    }
}
