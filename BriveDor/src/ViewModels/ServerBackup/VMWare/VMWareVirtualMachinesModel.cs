namespace BriveDor.ViewModels.ServerBackup.VMWare
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Text;

    /// <summary>
    /// A node of the VMware trees (server, data center, host, VM, datastore, disk): its name,
    /// check state and children. Initialize links the children to this node, so a node knows its
    /// path from the root.
    /// </summary>
    public class VMWareVirtualMachinesModel : INotifyPropertyChanged
    {
        private bool isChecked;
        private bool isExpanded;
        private bool isCheckboxVisible = true;

        public VMWareVirtualMachinesModel(string vmName, string vmxPath, string vmSize, string vmRef = "", bool isVmOn = false)
        {
            VMName = vmName;
            VMXPath = vmxPath;
            VMSize = vmSize;
            VMRef = vmRef;
            this.isVmOn = isVmOn;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string VMName { get; set; }
        public string VMXPath { get; set; }
        public string VMSize { get; set; }
        public string VMRef { get; set; }
        public bool isVmOn;

        /// <summary>What the node stands for: ipaddr, datacenter, hostip, backupvm, datastore or vmdk.</summary>
        public string key = string.Empty;

        /// <summary>The host's details of a VM node of the backup tree.</summary>
        public object Tag { get; set; }

        public VMWareVirtualMachinesModel Parent { get; private set; }

        public ObservableCollection<VMWareVirtualMachinesModel> Children { get; } = new ObservableCollection<VMWareVirtualMachinesModel>();

        /// <summary>Ticking a node ticks or clears all nodes below it.</summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                foreach (VMWareVirtualMachinesModel child in Children)
                {
                    child.IsChecked = value;
                }
                OnPropertyChanged("IsChecked");
            }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set { isExpanded = value; OnPropertyChanged("IsExpanded"); }
        }

        public bool IsCheckboxVisible
        {
            get { return isCheckboxVisible; }
            set { isCheckboxVisible = value; OnPropertyChanged("IsCheckboxVisible"); }
        }

        /// <summary>Links the children (as added so far) to this node.</summary>
        public void Initialize()
        {
            foreach (VMWareVirtualMachinesModel child in Children)
            {
                child.Parent = this;
            }
        }

        /// <summary>The names from the root down to this node, joined by '\'.</summary>
        public string GetFullPath()
        {
            return Parent == null ? VMName : Parent.GetFullPath() + "\\" + VMName;
        }

        /// <summary>
        /// The ticked nodes under nodes, one a line as "key=full path" (e.g.
        /// "vmdk=10.0.0.5\vm1\[ds1] vm1/vm1.vmdk"); with topLevelOnly the nodes below are not read,
        /// without withKey the line is the path alone.
        /// </summary>
        public static string GetCheckedNodes(ObservableCollection<VMWareVirtualMachinesModel> nodes, bool topLevelOnly = false, bool withKey = true)
        {
            StringBuilder lines = new StringBuilder();
            foreach (VMWareVirtualMachinesModel node in nodes)
            {
                if (node.IsChecked)
                {
                    lines.AppendLine(withKey ? node.key + "=" + node.GetFullPath() : node.GetFullPath());
                }
                if (!topLevelOnly)
                {
                    lines.Append(GetCheckedNodes(node.Children, false, withKey));
                }
            }
            return lines.ToString();
        }

        /// <summary>
        /// The paths (below the backup folder, joined by '\' after parentPath) of the ticked VM
        /// nodes of a backup-folder tree, e.g. "10.0.0.5\vm1" for the folder holding vm1's backup.ini.
        /// </summary>
        public static List<string> GetCheckedVmPaths(ObservableCollection<VMWareVirtualMachinesModel> nodes, string parentPath)
        {
            List<string> paths = new List<string>();
            foreach (VMWareVirtualMachinesModel node in nodes)
            {
                string path = string.IsNullOrEmpty(parentPath) ? node.VMName : parentPath + "\\" + node.VMName;
                if (node.key == "backupvm")
                {
                    if (node.IsChecked)
                    {
                        paths.Add(path);
                    }
                }
                else
                {
                    paths.AddRange(GetCheckedVmPaths(node.Children, path));
                }
            }
            return paths;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
