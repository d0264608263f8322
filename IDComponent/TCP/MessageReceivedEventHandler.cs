namespace IDComponent.TCP
{
    /// <summary>Handler of a message that arrived over TCP.</summary>
    public delegate void MessageReceivedEventHandler(object sender, TCPMessage message);
}
