namespace Hyperv
{
    /// <summary>
    /// Settings of a VM created on restore (New-VM): startup memory, generation and the switch
    /// its network adapter joins.
    /// </summary>
    public class HyperVVMConfig
    {
        public long MemoryMB { get; set; }
        public int Generation { get; set; }
        public string NetworkAdapter { get; set; }
    }
}
