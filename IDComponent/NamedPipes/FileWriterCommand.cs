namespace IDComponent.NamedPipes
{
    /// <summary>What the service's file writer does for a <see cref="FileWriterMessage"/>.</summary>
    public enum FileWriterCommand
    {
        /// <summary>Lets the user write to FolderPath (created when missing).</summary>
        GrantPermissions,
        /// <summary>Lets the user write to FolderPath or FilePath under the shared application data.</summary>
        GrantPermissionForCustomerFolder
    }
}
