namespace IDComponent.NamedPipes
{
    /// <summary>A request to the service's file writer, which runs with the rights the user lacks.</summary>
    public class FileWriterMessage
    {
        public FileWriterCommand Command { get; set; }

        public string FolderPath { get; set; }

        public string FilePath { get; set; }

        /// <summary>Profile (Windows user) that asks; set by the client.</summary>
        public string ProfileName { get; set; }
    }
}
