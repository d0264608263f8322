/*
 * Holds the close-button state and a navigation hint for a header that the adopt screens share.
 * Only the two close-button flags raise change notifications; CanGotoView and ViewType are plain
 * auto-properties, so a bound view is not told when they change.
 */
namespace IxteZo.AdoptPC
{
    public class AdoptHeaderModel : NotifyProperty
    {
        private bool _closeBtnEnabled;
        private bool _closeBtnVisible;

        public bool CanGotoView { get; set; }
        public System.Type ViewType { get; set; }

        public bool CloseBtnEnabled
        {
            get
            {
                return _closeBtnEnabled;
            }
            set
            {
                _closeBtnEnabled = value;
                RaisePropertyChanged("CloseBtnEnabled");
            }
        }

        public bool CloseBtnVisible
        {
            get
            {
                return _closeBtnVisible;
            }
            set
            {
                _closeBtnVisible = value;
                RaisePropertyChanged("CloseBtnVisible");
            }
        }

        /// <summary>
        /// Both flags start true, so a new header shows an enabled close button unless a screen's
        /// model turns it off afterwards.
        /// </summary>
        public AdoptHeaderModel()
        {
            CloseBtnEnabled = true;
            CloseBtnVisible = true;
        }
    }
}
