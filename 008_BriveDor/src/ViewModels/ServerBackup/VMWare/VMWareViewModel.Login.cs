namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using IDUserControlLib.ViewModels.Commands;
    using IDUserControlLib.ViewModels.MessageBoxServices;
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Vim25Api;
    using VmwareBackup;

    /// <summary>The VMware login page: the host's sign-in details and the login itself.</summary>
    public partial class VMWareViewModel
    {
        private string vmwareIPAdress = string.Empty;
        private string vmwareUserName = string.Empty;
        private string vmwarePort = "443";

        /// <summary>Pushes a password to the view's PasswordBox, which cannot be bound.</summary>
        public event Action<string> UpdateVMWarePassword;

        public string VMWareIPAdress
        {
            get { return vmwareIPAdress; }
            set { vmwareIPAdress = value; RaisePropertyChanged("VMWareIPAdress"); }
        }

        public string VMWareUserName
        {
            get { return vmwareUserName; }
            set { vmwareUserName = value; RaisePropertyChanged("VMWareUserName"); }
        }

        public string VMWarePort
        {
            get { return vmwarePort; }
            set { vmwarePort = value; RaisePropertyChanged("VMWarePort"); }
        }

        public string VMWarePassword { get; set; } = string.Empty;

        public ICommand VMWareResetLoginDetailsCommand
        {
            get { return new RelayCommand(o => { VMWareIPAdress = string.Empty; VMWareUserName = string.Empty; VMWarePassword = string.Empty; UpdateVMWarePassword?.Invoke(VMWarePassword); }); }
        }

        public ICommand LogintoELXiCommand
        {
            get { return new RelayCommand(LogintoELXiCommandExecute); }
        }

        /// <summary>Shows the password kept for the current login details in the view's box.</summary>
        public void VMWareLoginSelectionchanged()
        {
            UpdateVMWarePassword?.Invoke(VMWarePassword);
        }

        /// <summary>
        /// Signs in to the host with the entered details (the password from the PasswordBox passed in);
        /// on success the VMware tabs open, else the host's message is shown.
        /// </summary>
        public void LogintoELXiCommandExecute(object o)
        {
            PasswordBox passwordBox = o as PasswordBox;
            if (passwordBox != null)
            {
                VMWarePassword = passwordBox.Password;
            }
            Vmware vmware = new Vmware();
            VimService service = null;
            ServiceContent content = null;
            string errMessage = string.Empty;
            VMWARETYPE vmType = VMWARETYPE.NONE;
            bool loggedIn = vmware.GetVmwareServiceInsance(VMWareIPAdress, VMWareUserName, VMWarePassword, VMWarePort, ref service, ref content, ref errMessage, ref vmType) && content != null;
            ServerBackupViewModel.Instance.IsVMwareLoginSuccess = loggedIn;
            if (loggedIn)
            {
                vmware.CloseVmwareSession(service, content);
            }
            else
            {
                BriveDorMessageBoxForm.Show(errMessage, PopupType.ERROR, WindowType.MESSAGE);
            }
        }
    }
}
