namespace Hyperv
{
    /// <summary>
    /// One chunk file of a split disk dump waiting to be written into the restored disk.
    /// </summary>
    public class SplitItem
    {
        public int Number { get; }
        public string Path { get; }

        public SplitItem(int number, string path)
        {
            Number = number;
            Path = path;
        }
    }
}
