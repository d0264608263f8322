namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using IDUserControlLib.ViewModels.Commands;
    using IDUserControlLib.ViewModels.MessageBoxServices;
    using System;
    using System.Windows.Controls;
    using System.Windows.Input;
    using BriveDor.ViewModels.TCP;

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
        /// on success the host's VMs are listed and the VMware tabs open, else the host's message is shown.
        /// </summary>
        public void LogintoELXiCommandExecute(object o)
        {
            PasswordBox passwordBox = o as PasswordBox;
            if (passwordBox != null)
            {
                VMWarePassword = passwordBox.Password;
            }
            string errMessage;
            bool loggedIn = VMwareBackupVM.ConnectToHost(VMWareIPAdress, VMWareUserName, VMWarePassword, VMWarePort, out errMessage);
            ServerBackupViewModel.Instance.IsVMwareLoginSuccess = loggedIn;
            if (loggedIn)
            {
                // the service's reports of the VMware backup reach the backup tab
                TCPClientOperations.Instance.AdvanceBackupCommandMessageReceived -= Instance_MessageReceived;
                TCPClientOperations.Instance.AdvanceBackupCommandMessageReceived += Instance_MessageReceived;
                IDComponent.TCP.TCPClientWrapper.Instance.MessageReceived -= Instance_MessageReceived;
                IDComponent.TCP.TCPClientWrapper.Instance.MessageReceived += Instance_MessageReceived;
            }
            else
            {
                BriveDorMessageBoxForm.Show(errMessage, PopupType.ERROR, WindowType.MESSAGE);
            }
        }
    }
}
