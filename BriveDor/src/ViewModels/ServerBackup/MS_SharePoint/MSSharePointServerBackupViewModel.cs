using System.Collections.ObjectModel;
using BriveDor.ViewModels.ServerBackup.CommonControls;
using SharepointLib;

namespace BriveDor.ViewModels.ServerBackup.MS_SharePoint
{
    /// <summary>The SharePoint backup tab: the farm's web applications and sites, and where the backup goes.</summary>
    public class MSSharePointServerBackupViewModel : ServerBackupDestinationViewModel
    {
        private ObservableCollection<MSSharePointModel> sharePointWebsites = new ObservableCollection<MSSharePointModel>();

        public ObservableCollection<MSSharePointModel> SharePointWebsites
        {
            get { return sharePointWebsites; }
            set { SetProperty(ref sharePointWebsites, value); }
        }

        /// <summary>Lists the farm's web applications, sites and lists for the backup tree.</summary>
        public void ConfigureMSSharePointBackupSetControls()
        {
            SharePointWebsites = MSSharePointModel.MSSharePointDataLoad(new Sharepoint().GetWebApplications());
        }
    }
}
