/*
 * Bindable state for the replace step of adopting: the name of the machine being replaced, the
 * action button, the loading animation and the shared header. Turning the loading animation on or
 * off also locks or unlocks the button and the header's close button, so a running operation
 * cannot be started twice or closed midway.
 */
namespace IxteZo.AdoptPC
{
    public class AdoptPCReplaceModel : NotifyProperty
    {
        private bool _loadingAnimVisibility;
        private string _pcName;
        private bool _btnEnabled;
        private AdoptHeaderModel _header;

        /// <summary>
        /// Setting this also sets BtnEnabled and Header.CloseBtnEnabled to its opposite. Because of
        /// that, Header must not be null when this setter runs.
        /// </summary>
        public bool LoadingAnimVisibility
        {
            get
            {
                return _loadingAnimVisibility;
            }
            set
            {
                _loadingAnimVisibility = value;

                // Order inside the setter: first the dependent button states are changed, which
                // raises their own notifications, then LoadingAnimVisibility's own notification is
                // raised last.
                if (_loadingAnimVisibility)
                {
                    BtnEnabled = false;
                    Header.CloseBtnEnabled = false;
                }
                else
                {
                    BtnEnabled = true;
                    Header.CloseBtnEnabled = true;
                }
                RaisePropertyChanged("LoadingAnimVisibility");
            }
        }

        public string PCName
        {
            get
            {
                return _pcName;
            }
            set
            {
                _pcName = value;
                RaisePropertyChanged("PCName");
            }
        }

        public bool BtnEnabled
        {
            get
            {
                return _btnEnabled;
            }
            set
            {
                _btnEnabled = value;
                RaisePropertyChanged("BtnEnabled");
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

        public AdoptPCReplaceModel()
        {
            // The header must be assigned before LoadingAnimVisibility. That setter dereferences
            // Header, so swapping these two lines would throw a NullReferenceException during
            // construction.
            _header = new AdoptHeaderModel();
            // Setting false here also leaves the action button and the close button enabled at
            // start.
            LoadingAnimVisibility = false;
        }

    }
}
