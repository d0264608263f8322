/*
 * Bindable state for the device selection step of adopting: the list of device IDs offered,
 * whether the loading animation shows, and the shared header.
 */
using IDComponent.Utility;
using System.Collections.Generic;

namespace IxteZo.AdoptPC
{
    public class AdoptPCModel: NotifyProperty
    {
        private List<ComboBoxItemDeviceID> _deviceIDs;
        private bool _loadingAnimVisibility;
        private AdoptHeaderModel _header;

        /// <summary>
        /// Notification fires only when the whole list is replaced. Adding to or removing from the
        /// existing list raises nothing, so a bound view refreshes only after a new list is
        /// assigned.
        /// </summary>
        public List<ComboBoxItemDeviceID> DeviceIDs
        {
            get
            {
                return _deviceIDs;
            }
            set
            {
                _deviceIDs = value;
                RaisePropertyChanged("DeviceIDs");
            }
        }

        public bool LoadingAnimVisibility
        {
            get
            {
                return _loadingAnimVisibility;
            }
            set
            {
                _loadingAnimVisibility = value;
                RaisePropertyChanged("LoadingAnimVisibility");
            }
        }

        public AdoptHeaderModel Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
                RaisePropertyChanged("Header");
            }
        }

        public AdoptPCModel()
        {
            // This screen starts with its own header in default state and the loading animation
            // hidden.
            _header = new AdoptHeaderModel();
            LoadingAnimVisibility = false;
        }
    }
}
