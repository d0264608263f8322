/*
 * Bindable state for the adopt home screen: whether the add and replace buttons are enabled,
 * whether the loading animation shows, and the shared header. Each setter stores its value and
 * raises PropertyChanged under the property's own name. Bound views only refresh when these
 * setters are used, so changes must go through them rather than the fields.
 */
namespace IxteZo.AdoptPC
{
    public class AdoptPCHomeModel : NotifyProperty
    {
        private bool _addBtnEnabled;
        private bool _replaceBtnEnabled;
        private bool _loadingAnimVisibility;
        private AdoptHeaderModel _header;

        public bool AddBtnEnabled
        {
            get
            {
                return _addBtnEnabled;
            }
            set
            {
                _addBtnEnabled = value;
                RaisePropertyChanged("AddBtnEnabled");
            }
        }

        public bool ReplaceBtnEnabled
        {
            get
            {
                return _replaceBtnEnabled;
            }
            set
            {
                _replaceBtnEnabled = value;
                RaisePropertyChanged("ReplaceBtnEnabled");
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

        public AdoptPCHomeModel()
        {
            // The header is assigned to the field directly, so no Header notification is raised
            // during construction. Its own constructor already leaves the close button enabled and
            // visible.
            _header = new AdoptHeaderModel();
            // The start state has both buttons enabled and the loading animation hidden.
            AddBtnEnabled = true;
            ReplaceBtnEnabled = true;
            LoadingAnimVisibility = false;
        }
    }
}
