namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using System.ComponentModel;

    /// <summary>
    /// A VM chosen for restore (VMware and Hyper-V): the backed-up machine and the name it is
    /// restored under when it is restored as a new VM.
    /// </summary>
    public class VMDisplayModel : INotifyPropertyChanged
    {
        private string newVMName = string.Empty;
        private bool isNewVM;

        public event PropertyChangedEventHandler PropertyChanged;

        public string MachineName { get; set; } = string.Empty;

        public string NewVMName
        {
            get { return newVMName; }
            set
            {
                newVMName = value ?? string.Empty;
                OnPropertyChanged("NewVMName");
                OnPropertyChanged("IsValid");
            }
        }

        /// <summary>False restores over the VM itself; true restores it as a new VM named NewVMName.</summary>
        public bool IsNewVM
        {
            get { return isNewVM; }
            set
            {
                isNewVM = value;
                OnPropertyChanged("IsNewVM");
                OnPropertyChanged("IsValid");
            }
        }

        /// <summary>A new VM needs a name; a VM restored over itself is always valid.</summary>
        public bool IsValid
        {
            get { return !IsNewVM || !string.IsNullOrWhiteSpace(NewVMName); }
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
