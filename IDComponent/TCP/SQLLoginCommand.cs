/*
 * Holds a SQL Server user name, password and server name; neither constructor sets the inherited
 * Contents.
 */
namespace IDComponent.TCP
{
    /// <summary>SQL Server credentials for the service's database listing.</summary>
    public class SQLLoginCommand : TCPMessage
    {
        /// <summary>
        /// Leaves all three properties null.
        /// </summary>
        public SQLLoginCommand()
        {
        }

        public SQLLoginCommand(string userName, string password, string server)
        {
            UserName = userName;
            Password = password;
            Server = server;
        }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string Server { get; set; }
    }
}
