using IxteZo.DiskImage;
using BriveDor.ViewModels.BaseViewModels;
using BriveDor.ViewModels.ViewModelServices;
using IDComponent.TCP;

namespace BriveDor.ViewModels.ServerBackup.Clone_Computer_Backup
{
    /// <summary>
    /// Base for disk-clone tabs. Each instance subscribes to the service's load event and reloads
    /// only when the event names its own tab index.
    /// </summary>
    public abstract class DiskCloneTabViewModelBase : BaseViewModel
    {
        /// <summary>
        /// The <see cref="DiskImageBackupModel"/>
        /// </summary>
        public DiskImageBackupModel model;

        /// <summary>
        /// Whether the cdp has any active session or not
        /// </summary>
        public bool isLoggedIn;

        public int selectedTabIndex;

        public DiskCloneTabViewModelBase()
        {
            // The handler is attached to a singleton and never detached, so the service keeps
            // every tab instance alive and calls all of them on each load.
            DiskImageViewModelService.Instance.LoadDiskImageBackup += Instance_LoadDiskImageBackup;
        }

        private void Instance_LoadDiskImageBackup(int selectedTab)
        {
            // Tabs whose index differs ignore the event; selectedTabIndex must be set before a
            // load is raised.
            if(selectedTab != selectedTabIndex)
            {
                return;
            }

            // Settings load first, then the backup set, which may depend on them.
            LoadInitalizations();

            LoadBackupSet();

        }

        public abstract void LoadBackupSet();

        /// <summary>
        /// Load the initializations during user profile load
        /// </summary>
        public abstract void LoadInitalizations();

    }
}
