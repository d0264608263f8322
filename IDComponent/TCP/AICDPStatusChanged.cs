namespace IDComponent.TCP
{
    /// <summary>Continuous protection of an AI provider's data was switched on or off.</summary>
    public class AICDPStatusChanged : TCPMessage
    {
        public AICDPStatusChanged()
        {
        }

        public AICDPStatusChanged(string providerName)
        {
            ProviderName = providerName;
            Contents = providerName;
        }

        public string ProviderName { get; set; }
    }
}
