using System;

namespace BriveDor.ViewModels.ServerBackup.Office365
{
    /// <summary>The Office 365 admin-consent sign-in page: the signed-in admin and what the page shows.</summary>
    public class Office365LoginViewModel : BaseViewModels.BaseViewModel
    {
        private bool adminMessageVisible;
        private bool isOffice365LoginViewVisible = true;
        private string userName;
        private string tenantId;

        /// <summary>Asks the sign-in page to start the consent flow again.</summary>
        public event EventHandler OnLogin;

        public bool AdminMessageVisible
        {
            get { return adminMessageVisible; }
            set { SetProperty(ref adminMessageVisible, value); }
        }

        public bool IsOffice365LoginViewVisible
        {
            get { return isOffice365LoginViewVisible; }
            set { SetProperty(ref isOffice365LoginViewVisible, value); }
        }

        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        /// <summary>The consenting tenant, which signs the admin in as the password does.</summary>
        public string TenantId
        {
            get { return tenantId; }
            set { SetProperty(ref tenantId, value); }
        }
    }
}
