namespace IDComponent.TCP
{
    /// <summary>Asks the service for the SQL Server instances of this machine.</summary>
    public class SQLInstanceList : TCPMessage
    {
    }
}
