/*
 * Drives the first adopt-PC page, where the user either registers this computer as a new device or
 * moves on to replace an existing one. Adding runs the server call on a background task:
 * CreateNewLocation returns a BucketCreationError, and NewLocationCreated maps it to the next
 * page. Success leads to the result page; a failure leads to the rename page with a matching
 * message, and key verification failure also requests the private key view. Page switches are only
 * requested through ChangeView, and the target view models are fetched from AdoptVMRepository and
 * filled in around the switch. The buttons, including the header close button, stay disabled from
 * the click until the result is handled.
 */
using IDComponent;
using IDComponent.BackupRestore;
using IDComponent.TCP;
using IDComponent.Utility;
using IxteZo.AdoptPC;
using BriveDor.ViewModels.ViewModelServices;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Windows;

namespace BriveDor.ViewModels.LoginProcess.AdoptPC
{
    public class AdoptPCHomeViewModel : BaseViewModels.BaseViewModel, IAdoptViewModel
    {
        #region Objects
        private RelayCommand _addNewDevice; //newpc
        private RelayCommand _replaceExisting; //oldpc
        private AdoptPCHomeModel _modelObj;
        private AdoptHeaderViewModel _headerVM;

        #endregion

        #region Events
        public event ChangeViewEventHandler ChangeView;
        public event CloseWindowEventHandler CloseWindow;
        public event ShowPvtKeyViewHandler ShowPvtKeyViewFromAdopt;
        #endregion

        #region Properties
        public RelayCommand AddNewDeviceCommand
        {
            get
            {
                if (_addNewDevice == null)
                    _addNewDevice = new RelayCommand(AddNewDevice);
                return _addNewDevice;
            }
            set
            {
                _addNewDevice = value;
            }
        }

        public RelayCommand ReplaceExistingCommand
        {
            get
            {
                if (_replaceExisting == null)
                    _replaceExisting = new RelayCommand(ReplaceExistingDevice);
                return _replaceExisting;
            }
            set
            {
                _replaceExisting = value;
            }
        }

        public AdoptPCHomeModel ModelObj
        {
            get
            {
                return _modelObj;
            }
            set
            {
                _modelObj = value;                
                RaisePropertyChanged("ModelObj");
            }
        }

        /// <summary>
        /// Each read pushes this page's Header model into the header view model, so the title bar
        /// shows this page's button and navigation state.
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
        #endregion

        #region Constructor
        public AdoptPCHomeViewModel()
        {
            ModelObj = new AdoptPCHomeModel();
            HeaderVM = AdoptVMRepository.Get(typeof(AdoptHeaderViewModel)) as AdoptHeaderViewModel;
        }
        #endregion

        #region AddNewDevice Command

        /// <summary>
        /// Starts the bucket creation on a task and handles its result in the continuation, which
        /// also re-enables the buttons. This try only covers the setup steps, not the work done
        /// inside the task.
        /// </summary>
        public void AddNewDevice(object obj)
        {
            try
            {
                DisableButtons();
                ModelObj.LoadingAnimVisibility = true;
                string compName = ObjUtil.GetCompName(GlobalOp.sUsername);
                // Falls back to the machine's host name when no name is stored; for example, an
                // empty stored name on host "desk-01" sends "DESK-01".
                compName = string.IsNullOrEmpty(compName) ? Dns.GetHostName() : compName;
                Task.Run(() =>
                {
                    return CreateNewLocation(compName.ToUpperInvariant());
                }).ContinueWith(err =>
                {
                    NewLocationCreated(err.Result);
                });
            }  
            
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCHomeViewModel.AddNewDevice " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// CreateNewLocation: creates a new location for the user under the given name
        /// If the private key verification fails, the status key is read from the user profile
        /// </summary>
        /// <param name="name"></param>
        private BucketCreationError CreateNewLocation(string name)
        {
            // The returned value is the API's out error, not its boolean result; the boolean only
            // decides whether the name is stored and announced.
            BucketCreationError error = BucketCreationError.Success;
            bool created = false;
            try
            {
                BucketManagement objBM = new BucketManagement(Environment.UserName);
                string sos = Util.GetOperatingSystem();
                BucketInfo objBI;

                if (objBM.CreateNewBucket_API(GlobalOp.sUsername, name, sos, GlobalOp.sprofilename, out objBI, out error))
                {
                    created = true;
                    // The API received the name untrimmed, but the name is stored trimmed: a
                    // stored " office-pc " is sent as " OFFICE-PC " and saved as "OFFICE-PC".
                    ObjUtil.SetCompName(GlobalOp.sUsername, name.Trim().ToUpperInvariant(), false);
                    // Announces the new nickname over the TCP client once it has been saved
                    // locally.
                    TCPClientWrapper.Instance.SendMessage(new UpdateNickName(GlobalOp.sUsername, name.Trim().ToUpperInvariant(), string.Empty));
                }
                // Key verification failure is only traced here; NewLocationCreated turns it into
                // the private key prompt.
                if (error == BucketCreationError.KeyVerificationFailed)
                {
                    string KeyAndDesc = string.Empty;
                    ObjUtil.ReadUserProfile(GlobalOp.sLogPath + IBCOMMON + "\\", IBWINIDRIVEINI, ELMERAIDRIVE, "StatusKey", ref KeyAndDesc);
                    ObjUtil.Write_UITrace("CreateNewLocation:Pvt Key Verification Failed");
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCHomeViewModel.CreateNewLocation " + ex.Message.ToString());
                // An exception keeps any error the API already reported, and keeps Success if the
                // bucket was created before the throw. Only an exception with no prior outcome
                // becomes CreateBucketFailed.
                if (!created && error == BucketCreationError.Success)
                    error = BucketCreationError.CreateBucketFailed;
            }
            return error;
        }

        private void NewLocationCreated(BucketCreationError error)
        {
            try
            {
                ModelObj.LoadingAnimVisibility = false;
                // The stored name is read again here, so after a successful creation it picks up
                // the trimmed name just saved by SetCompName.
                string compname = ObjUtil.GetCompName(GlobalOp.sUsername);
                compname = string.IsNullOrEmpty(compname) ? Dns.GetHostName().ToUpperInvariant() : compname.ToUpperInvariant();
                // Buttons are re-enabled before branching, so this page is usable again whatever
                // the outcome.
                EnableButtons();
                if (error == BucketCreationError.Success)
                {
                    string pvtPath = ObjUtil.GetPortablePath(ObjUtil.APPDATA_PATH, BackupSetType.Local) + GlobalOp.sUsername + @"\";

                    // Writes the final machine name into the local database XML under the user's
                    // portable app-data folder.
                    ObjUtil.UpdateMPCNameInLocalDBXML(ObjUtil.GetDeviceInfo(GlobalOp.sUsername).ServerRoot, pvtPath, GlobalOp.sUsername, compname);

                    // Once the device exists, the AdoptLogout and IS_DELETE_NOTIF_PENDING entries
                    // in the user's profile are cleared.
                    ObjUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\" + GlobalOp.sUsername + @"\", IBWINSERVERINI, ELMERAIDRIVE, "AdoptLogout", string.Empty);
                    ObjUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + @"\" + GlobalOp.sUsername + @"\", IBWINSERVERINI, ELMERAIDRIVE, "IS_DELETE_NOTIF_PENDING", string.Empty);
                    ModelObj.LoadingAnimVisibility = false;

                    // The result view model is fetched before the switch, but its description is
                    // only set after RaiseChangeView returns.
                    AdoptPCResultViewModel adptRVM = AdoptVMRepository.Get(typeof(AdoptPCResultViewModel)) as AdoptPCResultViewModel;
                    RaiseChangeView(typeof(AdoptPCResultViewModel));
                    adptRVM.SetAdoptionDescription(ObjUtil.ProcessCompName(compname).Trim().ToUpperInvariant(), "create");
                }
                else
                {
                    // The switch to the rename page happens first and its text is set afterwards.
                    // An error value not matched below reaches the rename page with whatever text
                    // it already had.
                    RaiseChangeView(typeof(AdoptPCRenameViewModel));
                    AdoptPCRenameViewModel adptRVM = AdoptVMRepository.Get(typeof(AdoptPCRenameViewModel)) as AdoptPCRenameViewModel;
                    // The name is already in use, so the rename page shows the name-exists message
                    // and keeps or fills in a proposed name.
                    if (error == BucketCreationError.IDPWDNotMatch)
                    {
                        adptRVM.SetAdoptionDescription();
                    }

                    else if (error == BucketCreationError.KeyVerificationFailed)
                    {
                        // SetErrorDescription also hides the name entry and turns the rename
                        // button into OK. The rename page's own key-failure flag is not set from
                        // here, so OK there returns to this page rather than closing the window.
                        adptRVM.SetErrorDescription(string.Format(LocalizationUtility.GetLocalizationString("ADOPTPC_RENAME_ERR_1"), ObjUtil.ProcessCompName(compname.Trim().ToUpperInvariant())));
                        RaiseShowPvtView();
                    }

                    else if (error == BucketCreationError.NetworkFailure)
                    {
                        adptRVM.SetErrorDescription(string.Format(LocalizationUtility.GetLocalizationString("ADOPTPC_RENAME_ERR_2"), ObjUtil.ProcessCompName(compname.Trim().ToUpperInvariant())));
                    }

                    else if (error == BucketCreationError.CreateBucketFailed)
                    {
                        adptRVM.SetErrorDescription(string.Format(LocalizationUtility.GetLocalizationString("ADOPTPC_RENAME_ERR_3"), ObjUtil.ProcessCompName(compname.Trim().ToUpperInvariant())));
                    }
                }
            }  
            
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCHomeViewModel.NewLocationCreated " + ex.Message.ToString());
            }
        }
        #endregion

        #region ReplaceExisting Command
        /// <summary>
        /// Only requests the switch to AdoptPCViewModel; no model state changes here.
        /// </summary>
        public void ReplaceExistingDevice(object obj)
        {
            RaiseChangeView(typeof(AdoptPCViewModel));
        }
        #endregion

        #region Methods
        /// <summary>
        /// If no ChangeView handler is attached, the request is dropped without effect.
        /// </summary>
        void RaiseChangeView(Type viewModelType)
        {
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

        /// <summary>
        /// The header close button is disabled too, so the user cannot leave while the request is
        /// running.
        /// </summary>
        void DisableButtons()
        {
            ModelObj.AddBtnEnabled = false;
            ModelObj.ReplaceBtnEnabled = false;
            ModelObj.Header.CloseBtnEnabled = false;
        }

        void EnableButtons()
        {
            ModelObj.AddBtnEnabled = true;
            ModelObj.ReplaceBtnEnabled = true;
            ModelObj.Header.CloseBtnEnabled = true;
        }


        #endregion
    }
}
