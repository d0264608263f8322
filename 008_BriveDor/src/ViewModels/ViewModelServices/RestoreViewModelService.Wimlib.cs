namespace BriveDor.ViewModels.ViewModelServices
{
    using System;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.Linq;
    using IDComponent.Utility;
    using BriveDor.ViewModels.EVSOperations;
    using BriveDor.ViewModels.Utility;
    using TreeControls.Tree;

    public sealed partial class RestoreViewModelService
    {
        /// <summary>
        /// Lists the versions of the device's local disk-image backup: each folder under
        /// /ServerRoot is one version, named by its ticks. WimVersions maps the shown date to the
        /// ticks and WimlibVersionList (newest first) feeds the version combo; with no version both
        /// hold NO_VERSIONS. loaded runs once the lists are filled.
        /// </summary>
        public void LoadWimVersions(ComboBoxItemDeviceID machine, Action loaded)
        {
            AuthList authList = new AuthList(machine, null, null, string.Empty);
            authList.AuthlistCompleted += () =>
            {
                WimVersions.Clear();
                foreach (TreeDetails folder in authList.lstfileitems.Where(i => i.ResType == TreeDetails.ResourceType.Directory).OrderByDescending(i => i.Name.PadLeft(20, '0')))
                {
                    long ticks;
                    WimVersions[long.TryParse(folder.Name, out ticks) ? new DateTime(ticks).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : folder.Name] = folder.Name;
                }
                if (WimVersions.Count == 0)
                    WimVersions[ClientConstants.NO_VERSIONS] = ClientConstants.NO_VERSIONS;
                WimlibVersionList = new ObservableCollection<string>(WimVersions.Keys);
                loaded?.Invoke();
            };
            authList.GetAuthlistData(AuthListType.WimlibLocalTreeview, "/" + machine.ServerRoot);
        }
    }
}
