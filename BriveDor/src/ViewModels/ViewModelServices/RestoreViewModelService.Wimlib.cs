namespace BriveDor.ViewModels.ViewModelServices
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using IDComponent.Utility;
    using IDComponent.Wimlib;
    using BriveDor.ViewModels.EVSOperations;
    using BriveDor.ViewModels.Utility;
    using TreeControls.Tree;

    public sealed partial class RestoreViewModelService
    {
        /// <summary>
        /// Lists the versions of the device's local disk-image backup (the folders under
        /// /ServerRoot) into WimVersions and the version combo's WimlibVersionList; loaded runs
        /// once both are filled.
        /// </summary>
        public void LoadWimVersions(ComboBoxItemDeviceID machine, Action loaded)
        {
            AuthList authList = new AuthList(machine, null, null, string.Empty);
            authList.AuthlistCompleted += () =>
            {
                WimVersions = WimlibConfigHelper.ToVersionList(authList.lstfileitems.Where(i => i.ResType == TreeDetails.ResourceType.Directory).Select(i => i.Name), ClientConstants.NO_VERSIONS);
                WimlibVersionList = new ObservableCollection<string>(WimVersions.Keys);
                loaded?.Invoke();
            };
            authList.GetAuthlistData(AuthListType.WimlibLocalTreeview, "/" + machine.ServerRoot);
        }
    }
}
