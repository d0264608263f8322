/*
 * Bindable state for the result screen of adopting: a message text and a header. The header's
 * close button is hidden here, so this is the only one of these screens that starts without it.
 */
namespace IxteZo.AdoptPC
{
    public class AdoptResultModel : NotifyProperty
    {
        private string _message;
        private AdoptHeaderModel _header;

        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                RaisePropertyChanged("Message");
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

        public AdoptResultModel()
        {
            // The header goes through the property, so it is in place before its CloseBtnVisible
            // flag is changed on the next line.
            Header = new AdoptHeaderModel();
            Header.CloseBtnVisible = false;
        }
    }
}
