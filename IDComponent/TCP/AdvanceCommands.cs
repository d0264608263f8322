namespace IDComponent.TCP
{
    /// <summary>Requests answered by an <see cref="AdvanceBackupResponse"/>.</summary>
    public enum AdvanceCommands
    {
        GetDatabaseList,
        GetDMPDetails,
        ProductKeyValidation,
        GET_DRIVE_LIST,
        GetOffice365MailBoxList
    }
}
