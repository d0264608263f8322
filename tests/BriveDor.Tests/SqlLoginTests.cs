/*
 * Signs in to a SQL Server through SQLLogin while a MessageReceived handler on the shared TCPIP
 * instance answers as the service. The handler replies to each SQLLoginCommand with a
 * GetDatabaseList response. SignIn subscribes to the success and failure events, sets the
 * credentials and server, calls Sql_Login and polls until either event fires. The test signs in
 * twice with the same SQLLogin, first with a wrong password and then with the right one, and
 * checks the database lists after each attempt.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using BriveDor.ViewModels.ServerBackup.SQLServer;
using IDComponent;
using IDComponent.AdvanceBackup.SQLUserDefinedTypes;
using IDComponent.TCP;
using Xunit;

namespace BriveDor.Tests
{
    /// <summary>
    /// SQL Server sign-in as the login page runs it (SqlServerControlViewModel → SQLLogin): the
    /// credentials reach the service, whose GetDatabaseList answer signs in or refuses.
    /// </summary>
    public class SqlLoginTests
    {
        public SqlLoginTests()
        {
            // Makes sure the TCP server from TCPClientOperationsTests is up before any message is
            // sent.
            RuntimeHelpers.RunClassConstructor(typeof(TCPClientOperationsTests).TypeHandle);
        }

        /// <summary>The service side: the SQL host here knows sa/secret and two databases.</summary>
        private static void AnswerLogin(object sender, TCPMessage message)
        {
            SQLLoginCommand login = message as SQLLoginCommand;
            if (login == null)
                return;
            // Only sa/secret on HOST\SQLEXPRESS is accepted; messages that are not SQLLoginCommand
            // were already skipped.
            bool ok = login.UserName == "sa" && login.Password == "secret" && login.Server == "HOST\\SQLEXPRESS";
            List<DatabaseDetail> list = ok ? new List<DatabaseDetail> { new DatabaseDetail { Name = "master", Size = "1024" }, new DatabaseDetail { Name = "Sales", Size = "2048" } } : null;
            // On refusal both the database list and SimpleDBList are sent as null.
            TCPIP.Instance.SendMessage(new AdvanceBackupResponse(AdvanceCommands.GetDatabaseList, ok, list) { SimpleDBList = ok ? new List<string> { "Sales" } : null });
        }

        private static string SignIn(SQLLogin login, string user, string password)
        {
            string result = null;
            Action succeeded = () => result = "ok", failed = () => result = "failed";
            login.LoginSucceeded += succeeded;
            login.LoginFailed += failed;
            login.setdata(user, password, "HOST\\SQLEXPRESS");
            login.Sql_Login();
            // Waits up to 100 × 50 ms; if neither event fires, result stays null and the caller's
            // equality check fails.
            for (int i = 0; i < 100 && result == null; i++)
                Thread.Sleep(50);
            // Detached so the second sign-in on the same object does not also fire this call's
            // handlers.
            login.LoginSucceeded -= succeeded;
            login.LoginFailed -= failed;
            return result;
        }

        [Fact]
        public void WrongPasswordIsRefusedAndRightOneListsTheDatabases()
        {
            // Attached only for this test and removed in finally, since TCPIP.Instance is shared.
            TCPIP.Instance.MessageReceived += AnswerLogin;
            try
            {
                SQLLogin login = new SQLLogin(null);
                Assert.Equal("failed", SignIn(login, "sa", "wrong"));
                // After a refusal, Databases is empty rather than null.
                Assert.Empty(login.Databases);

                Assert.Equal("ok", SignIn(login, "sa", "secret"));
                Assert.Equal(new[] { "master", "Sales" }, login.Databases.ConvertAll(d => d.Name));
                Assert.Equal(new[] { "Sales" }, login.SimpleDbList);
            }
            finally
            {
                TCPIP.Instance.MessageReceived -= AnswerLogin;
            }
        }
    }
}
