/*
 * Visibility switches for the panels of the adopt window: device choice, home, rename, replace and
 * result. Each setter stores its value and raises PropertyChanged. The class does not make the
 * flags exclusive, so showing one panel and hiding the others is up to the caller. All five start
 * false, so nothing shows until a caller sets one.
 */
namespace IxteZo.AdoptPC
{
    public class AdoptPCWindowModel: NotifyProperty
    {
        private bool _adoptPCVisible;
        private bool _adoptHomeVisible;
        private bool _adoptRenameVisible;
        private bool _adoptReplaceVisible;
        private bool _adoptResultVisible;

        public bool AdoptPCVisible
        {
            get
            {
                return _adoptPCVisible;
            }
            set
            {
                _adoptPCVisible = value;
                RaisePropertyChanged("AdoptPCVisible");
            }
        }

        public bool AdoptHomeVisible
        {
            get
            {
                return _adoptHomeVisible;
            }
            set
            {
                _adoptHomeVisible = value;
                RaisePropertyChanged("AdoptHomeVisible");
            }
        }

        public bool AdoptRenameVisible
        {
            get
            {
                return _adoptRenameVisible;
            }
            set
            {
                _adoptRenameVisible = value;
                RaisePropertyChanged("AdoptRenameVisible");
            }
        }

        public bool AdoptReplaceVisible
        {
            get
            {
                return _adoptReplaceVisible;
            }
            set
            {
                _adoptReplaceVisible = value;
                RaisePropertyChanged("AdoptReplaceVisible");
            }
        }

        public bool AdoptResultVisible
        {
            get
            {
                return _adoptResultVisible;
            }
            set
            {
                _adoptResultVisible = value;
                RaisePropertyChanged("AdoptResultVisible");
            }
        }
    }
}
