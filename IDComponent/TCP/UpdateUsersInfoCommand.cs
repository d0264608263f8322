namespace IDComponent.TCP
{
    /// <summary>Tells the service to reload the users of this machine.</summary>
    public class UpdateUsersInfoCommand : TCPMessage
    {
    }
}
