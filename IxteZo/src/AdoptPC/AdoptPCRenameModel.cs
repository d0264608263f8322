/*
 * Bindable state for the rename step of adopting: two message texts, the entered name, the submit
 * button caption, and flags that enable or show each control. Every setter raises PropertyChanged
 * under its property name, except IsProceedBtn. That setter instead rewrites the two caption
 * properties, and their notifications are what refresh the button. The constructor sets up a
 * ready-to-type screen and fills the lower message from the localization resources.
 */
using IDComponent.Localization;

namespace IxteZo.AdoptPC
{
    public class AdoptPCRenameModel : NotifyProperty
    {
        private string _upperMessage;
        private string _lowerMessage;
        private string _pcName;
        private string _submitBtnUnderlineText;
        private string _submitBtnText;
        private bool _isProceed;
        private bool _loadingAnimVisibility;
        private bool _btnEnabled;
        private bool _txtboxEnabled;
        private bool _warningPicVisibility;
        private bool _upperMsgVisibility;
        private bool _lowerMsgVisibility;
        /// <summary>
        /// These two flags default to true so the name box and its label show before any setter
        /// runs. Every other flag starts false unless the constructor sets it.
        /// </summary>
        private bool _pcNameVisibility = true;
        private bool _pcLblVisibility = true;
        private AdoptHeaderModel _header;


        public string UpperMessage
        {
            get
            {
                return _upperMessage;
            }
            set
            {
                _upperMessage = value;
                RaisePropertyChanged("UpperMessage");
            }
        }

        public string LowerMessage
        {
            get
            {
                return _lowerMessage;
            }
            set
            {
                _lowerMessage = value;
                RaisePropertyChanged("LowerMessage");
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

        /// <summary>
        /// The button caption is split into a first letter and the rest. The setters of
        /// IsProceedBtn keep the two pieces paired.
        /// </summary>
        public string SubmitBtnUnderlineText
        {
            get
            {
                return _submitBtnUnderlineText;
            }
            set
            {
                _submitBtnUnderlineText = value;
                RaisePropertyChanged("SubmitBtnUnderlineText");
            }
        }

        public string SubmitBtnText
        {
            get
            {
                return _submitBtnText;
            }
            set
            {
                _submitBtnText = value;
                RaisePropertyChanged("SubmitBtnText");
            }
        }

        /// <summary>
        /// Picks one of two fixed captions. True gives "P" plus "roceed", which reads as Proceed;
        /// false gives "O" plus "K", which reads as OK. No notification is raised under this
        /// property's own name, so a binding to IsProceedBtn is not refreshed when the value
        /// changes.
        /// </summary>
        public bool IsProceedBtn
        {
            get
            {
                return _isProceed;
            }
            set
            {
                _isProceed = value;
                // The getter is read after the field has been stored, so the branch follows the
                // new value.
                if (IsProceedBtn)
                {
                    SubmitBtnUnderlineText = "P";
                    SubmitBtnText = "roceed";
                }
                else
                {
                    SubmitBtnUnderlineText = "O";
                    SubmitBtnText = "K";
                }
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

        public bool TxtboxEnabled
        {
            get
            {
                return _txtboxEnabled;
            }
            set
            {
                _txtboxEnabled = value;
                RaisePropertyChanged("TxtboxEnabled");
            }
        }

        public bool WarningPicVisibility
        {
            get
            {
                return _warningPicVisibility;
            }
            set
            {
                _warningPicVisibility = value;
                RaisePropertyChanged("WarningPicVisibility");
            }
        }

        public bool UpperMsgVisibility
        {
            get
            {
                return _upperMsgVisibility;
            }
            set
            {
                _upperMsgVisibility = value;
                RaisePropertyChanged("UpperMsgVisibility");
            }
        }

        public bool LowerMsgVisibility
        {
            get
            {
                return _lowerMsgVisibility;
            }
            set
            {
                _lowerMsgVisibility = value;
                RaisePropertyChanged("LowerMsgVisibility");
            }
        }

        public bool PCNameVisibility
        {
            get
            {
                return _pcNameVisibility;
            }
            set
            {
                _pcNameVisibility = value;
                RaisePropertyChanged("PCNameVisibility");
            }
        }

        public bool PCLblVisibility
        {
            get
            {
                return _pcLblVisibility;
            }
            set
            {
                _pcLblVisibility = value;
                RaisePropertyChanged("PCLblVisibility");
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

        /// <summary>
        /// The start state has the button and text box enabled, the Proceed caption, the loading
        /// animation hidden, and the name prompt as the lower message. Because IsProceedBtn is set
        /// here, both caption texts are filled before the view first reads them.
        /// </summary>
        public AdoptPCRenameModel()
        {
            BtnEnabled = true;
            TxtboxEnabled = true;
            IsProceedBtn = true;
            LoadingAnimVisibility = false;
            // The text comes from the localization resources under this key, so it follows the
            // resource language at the moment the model is built.
            LowerMessage = LocalizationResourceManager.GetLocalizedMessage("MSG_ADOPTPC_PROVIDE_NAME");
            // Unlike the other adopt models, this one assigns the header through the property, so
            // a Header notification is raised while the model is being built. The header also gets
            // CanGotoView set to true.
            Header = new AdoptHeaderModel();
            Header.CloseBtnEnabled = true;
            Header.CanGotoView = true;
        }
    }
}
