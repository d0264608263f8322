namespace BriveDor.ViewModels.ServerBackup.Office365
{
    /// <summary>One mailbox of the Office 365 backup and restore lists (its SMTP address).</summary>
    public class Office365MailBoxDetails : BaseViewModels.BaseViewModel
    {
        private bool isSelected;

        public string MailBox { get; set; }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetProperty(ref isSelected, value); }
        }
    }
}
