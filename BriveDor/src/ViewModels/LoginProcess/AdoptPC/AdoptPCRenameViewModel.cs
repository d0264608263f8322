/*
 * Drives the adopt-PC page where the user enters a different device name after a creation attempt
 * failed, and where the outcome of that attempt is shown. A single submit button serves two modes
 * through IsProceedBtn. In proceed mode it retries bucket creation with ModelObj.PCName on a
 * background task; after SetErrorDescription it acts as OK and either closes the window or returns
 * home. isEncFailed carries a key verification failure from NewLocationCreated to the next OK
 * press. Every page switch goes through RaiseChangeView, which calls ResetModel first, and the
 * header's ChangeView also triggers ResetModel, so the page is back in proceed mode whenever it is
 * left.
 */
using IDComponent;
using IxteZo.AdoptPC;
using IDComponent.BackupRestore;
using IDComponent.TCP;
using IDComponent.Utility;
using System;
using System.Threading.Tasks;
using System.Windows;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;

namespace BriveDor.ViewModels.LoginProcess.AdoptPC
{
    public class AdoptPCRenameViewModel : BaseViewModels.BaseViewModel, IAdoptViewModel
    {
        #region Objects

        private AdoptPCRenameModel _modelObj;
        private AdoptHeaderViewModel _headerVM;
        RelayCommand<Window> _submit;

        /// <summary>
        /// Set only when a retry here fails key verification; it makes the next OK close the window
        /// and is cleared after every OK press.
        /// </summary>
        bool isEncFailed = false;
        #endregion

        #region Events
        public event ChangeViewEventHandler ChangeView;
        public event CloseWindowEventHandler CloseWindow;
        public event ShowPvtKeyViewHandler ShowPvtKeyViewFromAdopt;
        #endregion

        #region Properties
        public AdoptPCRenameModel ModelObj
        {
            get { return _modelObj; }
            set
            {
                _modelObj = value;
                RaisePropertyChanged("_modelObj");
            }
        }

        /// <summary>
        /// Reading this assigns this page's Header model to the shared header view model.
        /// </summary>
        public AdoptHeaderViewModel HeaderVM
        {
            get
            {
                _headerVM.ModelObj = _modelObj.Header;
                return _headerVM;
            }
            set
            {
                _headerVM = value;
                RaisePropertyChanged("HeaderVM");
            }
        }

        public RelayCommand<Window> SubmitCommand
        {
            get
            {
                if (_submit == null)
                    _submit = new RelayCommand<Window>(SubmitBtnClicked);
                return _submit;
            }
            set
            {
                _submit = value;
            }
        }
        #endregion

        #region Constructor
        public AdoptPCRenameViewModel()
        {
            ModelObj = new AdoptPCRenameModel();
            HeaderVM = AdoptVMRepository.Get(typeof(AdoptHeaderViewModel)) as AdoptHeaderViewModel;
            // Removing the handler before adding it keeps this instance's handler attached at most
            // once to the header's ChangeView.
            HeaderVM.ChangeView -= ViewChanged;
            HeaderVM.ChangeView += ViewChanged;
        }
        #endregion


        #region Event Handlers
        /// <summary>
        /// Any navigation raised by the header, such as its close button acting as back, returns
        /// this page to its initial proceed state.
        /// </summary>
        private void ViewChanged(Type viewModelType)
        {
            ResetModel();
        }
        #endregion


        #region Methods
        /// <summary>
        /// Called by the home page when the name is already taken. A PCName already entered is kept
        /// and uppercased, and only an empty one is filled from the stored name; the message always
        /// quotes the stored name. For example, stored "desk-01" with an empty PCName gives PCName
        /// "DESK-01".
        /// </summary>
        public void SetAdoptionDescription()
        {
            try
            {
                string pcName = ObjUtil.GetCompName(GlobalOp.sUsername).ToUpperInvariant();
                ModelObj.PCName = string.IsNullOrEmpty(ModelObj.PCName) ? pcName : ModelObj.PCName.ToUpperInvariant();

                ModelObj.UpperMessage = string.Format(LocalizationUtility.GetLocalizedMessage("LBL_ADOPTPC_EXISTS"), pcName);
            }
            
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCRenameViewModel.SetAdoptionDescription " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Restores proceed mode and the name entry after an error layout; WarningPicVisibility is
        /// left as it was.
        /// </summary>
        void ResetModel()
        {
            try
            {
                ModelObj.BtnEnabled = true;
                ModelObj.TxtboxEnabled = true;
                ModelObj.IsProceedBtn = true;
                ModelObj.LoadingAnimVisibility = false;
                ModelObj.UpperMsgVisibility = true;
                ModelObj.LowerMsgVisibility = true;
                ModelObj.PCLblVisibility = true;
                ModelObj.PCNameVisibility = true;
                ModelObj.LowerMessage = LocalizationUtility.GetLocalizedMessage("MSG_ADOPTPC_PROVIDE_NAME");

                ResetHeader(ModelObj.Header);
            }
            
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCRenameViewModel.ResetModel " + ex.Message.ToString());
            }
        }

        void ResetHeader(AdoptHeaderModel obj)
        {
            obj.CloseBtnEnabled = true;
            // Leaves CanGotoView set, so the header close button navigates instead of closing the
            // window.
            obj.CanGotoView = true;
        }

        private void SubmitBtnClicked(Window window)
        {
            try
            {
                // IsProceedBtn is true after ResetModel or a name clash, and false after
                // SetErrorDescription.
                if (ModelObj.IsProceedBtn)
                {
                    ProceedBtnClicked();
                }
                else
                {
                    OkBtnClicked(window);
                }
            }

            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCRenameViewModel.SubmitBtnClicked " + ex.Message.ToString());
            }
        }

        void ProceedBtnClicked()
        {
            try
            {
                ModelObj.LoadingAnimVisibility = true;
                DisableButtons();
                // The lower message switches to a progress text for the processed name, and the
                // warning and upper message are hidden while the request runs.
                ModelObj.LowerMessage = string.Format(LocalizationUtility.GetLocalizedMessage("MSG_ADOPTPC_PREPARED_FORBKP"), ObjUtil.ProcessCompName(ModelObj.PCName.ToUpperInvariant()));
                ModelObj.WarningPicVisibility = false;
                ModelObj.UpperMsgVisibility = false;

                Task.Run(() =>
                {
                    // PCName is read when the task runs, so the name sent is the one held at that
                    // moment.
                    return CreateNewLocation(ModelObj.PCName.ToUpperInvariant());
                }).ContinueWith(err =>
                {
                    NewLocationCreated(err.Result);
                });
            }
            
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCRenameViewModel.ProceedBtnClicked " + ex.Message.ToString());
            }
        }

        private BucketCreationError CreateNewLocation(string nickName)
        {
            // Only the API's out error decides the outcome; its boolean result controls whether
            // the name is stored and announced.
            BucketCreationError error = BucketCreationError.Success;
            try
            {
                BucketManagement objBM = new BucketManagement(Environment.UserName);
                string sos = Util.GetOperatingSystem();
                BucketInfo objBI;

                if (objBM.CreateNewBucket_API(GlobalOp.sUsername, nickName, sos, GlobalOp.sprofilename, out objBI, out error))
                {
                    // Stores the trimmed, uppercased nickname and announces it over the TCP
                    // client.
                    ObjUtil.SetCompName(GlobalOp.sUsername, nickName.Trim().ToUpper(), false);
                    TCPClientWrapper.Instance.SendMessage(new UpdateNickName(GlobalOp.sUsername, nickName.Trim().ToUpper(), string.Empty));
                }
                if (error == BucketCreationError.KeyVerificationFailed)
                {
                    string KeyAndDesc = string.Empty;
                    ObjUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", ref KeyAndDesc);
                    ObjUtil.Write_UITrace("CreateNewLocation:Pvt Key Verification Failed");
                }
            }
            catch (Exception ex)
            {
                // Any exception is reported as CreateBucketFailed, even one raised after the
                // bucket was created.
                error = BucketCreationError.CreateBucketFailed;
                ObjUtil.Write_UITrace("Error in AdoptPCRenameViewModel.CreateNewLocation " + ex.Message.ToString());
            }
            return error;
        }

        /// <summary>
        /// Maps the result to one of three layouts. Success moves to the result page, a name clash
        /// keeps this page in proceed mode for another try, and the other listed errors switch to
        /// the OK layout through SetErrorDescription.
        /// </summary>
        private void NewLocationCreated(BucketCreationError error)
        {
            try
            {
                ModelObj.LoadingAnimVisibility = false;
                if (error == BucketCreationError.Success)
                {
                    string pvtPath = ObjUtil.GetPortablePath(ObjUtil.APPDATA_PATH, BackupSetType.Local) + GlobalOp.sUsername + @"\";
                    // Writes the chosen name, uppercased, into the local database XML under the
                    // user's portable app-data folder.
                    ObjUtil.UpdateMPCNameInLocalDBXML(ObjUtil.GetDeviceInfo(GlobalOp.sUsername).ServerRoot, pvtPath, GlobalOp.sUsername, ModelObj.PCName.ToUpperInvariant());
                    ObjUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\" + GlobalOp.sUsername + @"\", IBWINSERVERINI, ELMERAIDRIVE, "AdoptLogout", string.Empty);
                    ObjUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\" + GlobalOp.sUsername + @"\", IBWINSERVERINI, ELMERAIDRIVE, "IS_DELETE_NOTIF_PENDING", string.Empty);

                    AdoptPCResultViewModel adptRVM = AdoptVMRepository.Get(typeof(AdoptPCResultViewModel)) as AdoptPCResultViewModel;
                    // RaiseChangeView resets this page before switching, and the result page is
                    // described after the switch.
                    RaiseChangeView(typeof(AdoptPCResultViewModel));
                    adptRVM.SetAdoptionDescription(ObjUtil.ProcessCompName(ModelObj.PCName).Trim().ToUpperInvariant(), "create");
                }
                else if (error == BucketCreationError.IDPWDNotMatch)
                {
                    // The clash case rebuilds the proceed layout step by step, including the
                    // warning icon, instead of calling ResetModel.
                    ModelObj.UpperMessage = string.Format(LocalizationUtility.GetLocalizedMessage("LBL_ADOPTPC_EXISTS"), ObjUtil.ProcessCompName(ModelObj.PCName.ToUpperInvariant()));
                    ModelObj.UpperMsgVisibility = true;
                    ModelObj.WarningPicVisibility = true;
                    ModelObj.LowerMessage = LocalizationUtility.GetLocalizedMessage("MSG_ADOPTPC_PROVIDE_NAME");
                    ModelObj.LowerMsgVisibility = true;
                    ModelObj.IsProceedBtn = true;  
                    EnableButtons();
                }
                else if (error == BucketCreationError.KeyVerificationFailed)
                {
                    SetErrorDescription(string.Format(LocalizationUtility.GetLocalizationString("LBL_ADOPTPC_ENCFAILED"), ObjUtil.ProcessCompName(ModelObj.PCName.ToUpperInvariant())));
                    // Remembered so that the next OK closes the adoption window instead of
                    // returning to the home page.
                    isEncFailed = true;
                    RaiseShowPvtView();
                }
                else if (error == BucketCreationError.NetworkFailure)
                {
                    SetErrorDescription(string.Format(LocalizationUtility.GetLocalizationString("LBL_ADOPTPC_NETWORKERR"), ObjUtil.ProcessCompName(ModelObj.PCName.ToUpperInvariant())));
                }
                else if (error == BucketCreationError.CreateBucketFailed)
                {
                    SetErrorDescription(string.Format(LocalizationUtility.GetLocalizationString("LBL_ADOPTPC_UNKNOWNERR"), ObjUtil.ProcessCompName(ModelObj.PCName.ToUpperInvariant())));
                }
            }

            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCRenameViewModel.NewLocationCreated " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// The finally block clears isEncFailed whether the window closed, the page switched or an
        /// exception was traced.
        /// </summary>
        private void OkBtnClicked(Window window)
        {
            try
            {
                if (isEncFailed)
                {
                    RaiseCloseWindow(window);
                }
                else
                {
                    RaiseChangeView(typeof(AdoptPCHomeViewModel));
                }
            }
            
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCRenameViewModel.OkBtnClicked " + ex.Message.ToString());
            }
            finally
            {
                isEncFailed = false;
            }
        }

        /// <summary>
        /// Switches the page to its OK layout. It hides the name entry and upper message, shows the
        /// warning and this message, and re-enables the button and the header close button so OK
        /// can be pressed.
        /// </summary>
        public void SetErrorDescription(string msg)
        {
            ModelObj.LowerMessage = msg;
            ModelObj.LowerMsgVisibility = true;
            ModelObj.UpperMsgVisibility = false;
            ModelObj.WarningPicVisibility = true;
            ModelObj.IsProceedBtn = false;
            ModelObj.PCLblVisibility = false;
            ModelObj.PCNameVisibility = false;
            ModelObj.BtnEnabled = true;
            ModelObj.Header.CloseBtnEnabled = true;
        }
        #endregion

        #region Button Reset Methods
        /// <summary>
        /// Reaches the header through the repository's header view model, and so changes whichever
        /// header model that view model currently holds.
        /// </summary>
        private void DisableButtons()
        {
            ModelObj.BtnEnabled = false;
            ModelObj.TxtboxEnabled = false;
            AdoptHeaderViewModel adptHVM = AdoptVMRepository.Get(typeof(AdoptHeaderViewModel)) as AdoptHeaderViewModel;
            adptHVM.ModelObj.CloseBtnEnabled = false;
        }

        private void EnableButtons()
        {
            ModelObj.BtnEnabled = true;
            ModelObj.TxtboxEnabled = true;
            AdoptHeaderViewModel adptHVM = AdoptVMRepository.Get(typeof(AdoptHeaderViewModel)) as AdoptHeaderViewModel;
            adptHVM.ModelObj.CloseBtnEnabled = true;
        }

        /// <summary>
        /// Unlike the header's close path, this closes the window itself after notifying handlers
        /// and writes no profile values.
        /// </summary>
        void RaiseCloseWindow(Window window)
        {
            if (CloseWindow != null)
            {
                CloseWindow(window);
            }
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// Resetting before raising means the page is already in proceed mode the next time it is
        /// shown.
        /// </summary>
        void RaiseChangeView(Type viewModelType)
        {
            ResetModel();
            if (ChangeView != null)
            {
                ChangeView(viewModelType);
            }
        }

        void RaiseShowPvtView()
        {
            if (ShowPvtKeyViewFromAdopt != null)
            {
                ShowPvtKeyViewFromAdopt();
            }
        }
        #endregion
    }
}
