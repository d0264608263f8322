namespace IDComponent.MFTEnumeration
{
    /// <summary>
    /// Totals of an enumerated backup set: files, bytes, and items no longer found.
    /// </summary>
    public class Statistics
    {
        public long Count { get; set; }
        public long Size { get; set; }
        public long Missing { get; set; }
    }
}
