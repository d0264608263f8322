namespace IDComponent.TCP
{
    /// <summary>Kind of a <see cref="TCPMessage"/>.</summary>
    public enum MessageType
    {
        Command,
        Request,
        Response,
        Update,
        BACKUP_RESTORE_RESULT
    }
}
