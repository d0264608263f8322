namespace BriveDor.ViewModels.ServerBackup.Office365
{
    /// <summary>One backed-up mailbox of the Office 365 restore list (its SMTP address).</summary>
    public class Office365MailBoxDetails
    {
        public string MailBox { get; set; }
    }
}
