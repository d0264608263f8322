using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BriveDor.ViewModels.BaseViewModels;
using ClassLibrary1;
using IDComponent.AdvanceBackup.HyperV;

namespace BriveDor.ViewModels.ServerBackup.Hyperv
{
    /// <summary>
    /// The Hyper-V screen (one instance): its backup and restore tabs, and the VMs of this host
    /// that both read.
    /// </summary>
    public partial class HyperVControlViewModel : BaseViewModel
    {
        /// <summary>The WMI namespace of Hyper-V on this host.</summary>
        public const string HyperVNamespace = @"root\virtualization\v2";

        private bool isHyperVRestoreTabEnabled = true;
        private bool isHyperVListQuerying;
        private List<VMBackupInfo> hyperVVMListDetails = new List<VMBackupInfo>();

        public HyperVControlViewModel()
        {
            HyperVBackupVM = new HyperVBackupViewModel();
            HyperVBackupVM.LoadVMList(this);
        }

        /// <summary>False while a restore runs.</summary>
        public bool IsHyperVRestoreTabEnabled
        {
            get { return isHyperVRestoreTabEnabled; }
            set { isHyperVRestoreTabEnabled = value; RaisePropertyChanged("IsHyperVRestoreTabEnabled"); }
        }

        /// <summary>True while the VMs of the host are being listed.</summary>
        public bool IsHyperVListQuerying
        {
            get { return isHyperVListQuerying; }
            set { isHyperVListQuerying = value; RaisePropertyChanged("IsHyperVListQuerying"); }
        }

        /// <summary>The VMs of this host (name and id), as last listed.</summary>
        public List<VMBackupInfo> HyperVVMListDetails
        {
            get { return hyperVVMListDetails; }
            set { hyperVVMListDetails = value; RaisePropertyChanged("HyperVVMListDetails"); }
        }

        /// <summary>
        /// Lists the VMs of this host into HyperVVMListDetails; a host that can't be asked leaves
        /// the list empty.
        /// </summary>
        public async Task GetHyperVVMList()
        {
            IsHyperVListQuerying = true;
            List<VMBackupInfo> vms = new List<VMBackupInfo>();
            try
            {
                foreach (string[] vm in await Task.Run(() => List_VM.GetVirtualMachines(HyperVNamespace)))
                {
                    vms.Add(new VMBackupInfo { Name = vm[0], VMID = vm[1] });
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in HyperVControlViewModel.GetHyperVVMList: " + ex.Message);
            }
            HyperVVMListDetails = vms;
            IsHyperVListQuerying = false;
        }
    }
}
