namespace BriveDor.ViewModels.Restore
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using IDComponent.Utility;
    using BriveDor.ViewModels.BaseViewModels;
    using BriveDor.ViewModels.EVSOperations;
    using BriveDor.ViewModels.Utility;
    using BriveDor.ViewModels.ViewModelServices;

    /// <summary>
    /// Header above the restore trees: the backup locations (devices) to restore from, refresh,
    /// and whether the header can be used while a restore or a tree load runs.
    /// </summary>
    public class RestoreCommonHeaderGrid : BaseViewModel
    {
        private bool isRestoreHeaderEnabled = true;
        private bool isAnyItemChecked;
        private ObservableCollection<ComboBoxItemDeviceID> machineList = new ObservableCollection<ComboBoxItemDeviceID>();

        public bool IsRestoreHeaderEnabled
        {
            get { return isRestoreHeaderEnabled; }
            set { isRestoreHeaderEnabled = value; RaisePropertyChanged("IsRestoreHeaderEnabled"); }
        }

        public bool IsAnyItemChecked
        {
            get { return isAnyItemChecked; }
            set { isAnyItemChecked = value; RaisePropertyChanged("IsAnyItemChecked"); }
        }

        public ObservableCollection<ComboBoxItemDeviceID> MachineList
        {
            get { return machineList; }
            set { machineList = value; RaisePropertyChanged("MachineList"); }
        }

        /// <summary>
        /// Lists the account's backup locations; the one chosen before stays chosen when it is
        /// still listed, else the first. The trees then load from it.
        /// </summary>
        public async Task GetDeviceList(AuthListType listType, bool isRefresh)
        {
            try
            {
                MachineList = await new RestorePCDetails(listType).GetDeviceList();
                ComboBoxItemDeviceID selected = ViewModelService.Instance.SelectedDeviceInRestore;
                if (isRefresh || selected == null || !MachineList.Any(m => m.DeviceID == selected.DeviceID))
                {
                    selected = MachineList.FirstOrDefault(m => selected != null && m.DeviceID == selected.DeviceID) ?? MachineList.FirstOrDefault();
                }
                ViewModelService.Instance.SelectedDeviceInRestore = selected;
                RestoreViewModel restoreVM = RestoreViewModelService.Instance.RestoreVM;
                foreach (RestoreGridViewModel grid in new[] { restoreVM.RestoreOnlineTreeVM, restoreVM.RestoreExpressTreeVM, restoreVM.RestoreWimlibLocalTreeVM, restoreVM.RestoreTreeVM })
                {
                    grid.SetDefaultProperties(selected);
                }
                RestoreViewModelService.Instance.DeviceListRecievedExecute();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in RestoreCommonHeaderGrid.GetDeviceList: " + ex.Message);
            }
        }

        /// <summary>Lists the locations again and reloads the trees.</summary>
        public async void RefreshCommandExecute()
        {
            await GetDeviceList(RestoreViewModelService.Instance.RestoreVM.restoreType, true);
        }
    }
}
