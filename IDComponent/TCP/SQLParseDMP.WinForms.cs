namespace IDComponent.TCP
{
    /// <summary>
    /// Asks the service to read a SQL Server dump file; it answers with an
    /// AdvanceBackupResponse (GetDMPDetails) holding the dump's DMPDetails.
    /// </summary>
    public partial class SQLParseDMP : TCPMessage
    {
        public SQLParseDMP()
        {
        }

        public SQLParseDMP(string userName, string password, string server, string dmpFile, string uncPath)
        {
            UserName = userName;
            Password = password;
            Server = server;
            DMPFile = dmpFile;
            UNCPath = uncPath;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public string DMPFile { get; set; }
        public string UNCPath { get; set; }
    }
}
