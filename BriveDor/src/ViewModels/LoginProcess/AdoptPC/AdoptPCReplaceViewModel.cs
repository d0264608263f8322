/*
 * Drives the "replace" step of adopting this computer onto a device the user already has.
 * SetAdoptionDescription stores the chosen device first, and then the Skip or Continue command
 * records whether old data should be pulled and starts a background server call. The result comes
 * back to LocationCreated. On success it opens the result screen, sends a
 * RemoteManageAdoptionRequestCommand over TCP and clears two per-user profile entries. Each known
 * error code opens the rename screen with a localized message. The header view model and the other
 * screens are the shared instances kept in AdoptVMRepository.
 */
using IDComponent.BackupRestore;
using IDUserControlLib.ViewModels.Commands;
using IDUserControlLib.ViewModels.Utility;
using IxteZo.AdoptPC;
using System;
using System.Threading.Tasks;

using Client.Utility;
using IDComponent.TCP;
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.LoginProcess.AdoptPC
{
    public class AdoptPCReplaceViewModel : BaseViewModel, IAdoptViewModel
    {
        #region Events
        public event ChangeViewEventHandler ChangeView;
        public event CloseWindowEventHandler CloseWindow;
        public event ShowPvtKeyViewHandler ShowPvtKeyViewFromAdopt;
        #endregion
        #region Properties
        /// <summary>
        /// Device picked on the previous screen. It is set only through SetAdoptionDescription and
        /// read by AdoptLocation and LocationCreated, so it must be set before Skip or Continue
        /// runs.
        /// </summary>
        BucketInfo bucketInfo;
        AdoptPCReplaceModel _modelObj;
        AdoptHeaderViewModel _headerVM;
        private RelayCommand _skipCommand;
        private RelayCommand _continueCommand;
        /// <summary>
        /// False after Skip and true after Continue. It is read later, on success, and sent as the
        /// old-data flag of the adoption request.
        /// </summary>
        private bool isOldDataRequired;

        public AdoptPCReplaceModel ModelObj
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

        public AdoptHeaderViewModel HeaderVM
        {
            get
            {
                // Every adoption screen gets the same AdoptHeaderViewModel from the repository, so
                // each read rebinds it to this screen's header model. This also means the getter
                // needs _modelObj to be set already.
                _headerVM.ModelObj = _modelObj.Header;
                return _headerVM;
            }
            set
            {
                _headerVM = value;
                RaisePropertyChanged("HeaderVM");
            }
        }

        public RelayCommand SkipCommand
        {
            get
            {
                // The command is created on first read and then reused, unless a setter call
                // replaces it.
                if (_skipCommand == null)
                {
                    _skipCommand = new RelayCommand(Skip);
                }
                return _skipCommand;
            }

            set
            {
                _skipCommand = value;
            }
        }

        public RelayCommand ContinueCommand
        {
            get
            {
                if (_continueCommand == null)
                {
                    _continueCommand = new RelayCommand(Continue);
                }
                return _continueCommand;
            }

            set
            {
                _continueCommand = value;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// AdoptPC Screen handling view model
        /// </summary>
        public AdoptPCReplaceViewModel( )
        {
            // This must stay ahead of the HeaderVM lines, because reading HeaderVM dereferences
            // _modelObj.Header.
            ModelObj = new AdoptPCReplaceModel();
            HeaderVM = AdoptVMRepository.Get(typeof(AdoptHeaderViewModel)) as AdoptHeaderViewModel;
            // Tells the shared header that AdoptPCViewModel is the screen before this one.
            HeaderVM.SetPreviousView(typeof(AdoptPCViewModel));

        }
        #endregion

        #region Private methods
        public void Skip(object obj)
        {
            try
            {
                ObjUtil.Write_UITrace("[ADOPTION] User Selection : Skip.");
                // The flag is set before AdoptLocation starts, because the continuation reads the
                // field once the server call has finished.
                isOldDataRequired = false;
                AdoptLocation();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCReplaceViewModel.Skip " + ex.Message.ToString());
            }
        }
        public void Continue(object obj)
        {
            try
            {
                ObjUtil.Write_UITrace("[ADOPTION] User Selection : Continue.");
                // Same path as Skip, but the adoption request that is sent later will ask for old
                // data.
                isOldDataRequired = true;
                AdoptLocation();
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCReplaceViewModel.Continue " + ex.Message.ToString());
            }
        }
        private void AdoptLocation()
        {
            try
            {
                // Shown here and hidden again as the first step of LocationCreated.
                _modelObj.LoadingAnimVisibility = true;
                BucketInfo bucketInfoResponse = null;
                // The task runs AdoptPCLocation. Its out argument writes the captured local
                // bucketInfoResponse, which the continuation reads only after the antecedent has
                // finished. err.Result is the returned error code. This try block only covers
                // starting the task; errors raised later are handled inside LocationCreated.
                Task.Run(() => AdoptPCLocation(bucketInfo, out bucketInfoResponse)).ContinueWith(err => LocationCreated(bucketInfo, bucketInfoResponse,  err.Result));
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCReplaceViewModel.AdoptLocation " + ex.Message.ToString());
            }
        }
        /// <summary>
        /// Asks the server to take over the chosen device for this computer. Returns OperationFailed
        /// if an exception is caught, so a local failure is reported as an error.
        /// </summary>
        private BucketCreationError AdoptPCLocation(BucketInfo bucketInfo, out BucketInfo bucketInfoResponse)
        {
            BucketCreationError bucketError = BucketCreationError.None;
            // C# requires an out parameter to be assigned on every path, including the catch path,
            // so it gets an empty object up front. AdoptPC then overwrites it.
            bucketInfoResponse = new BucketInfo();
            try
            {
                // The computer name stored for this user is sent together with the chosen device's
                // id, server root and OS.
                string compName = ObjUtil.GetCompName(GlobalOp.sUsername);
                BucketManagement bktMgmt = new BucketManagement(Environment.UserName);
                bktMgmt.AdoptPC(GlobalOp.sUsername, bucketInfo.DeviceId, bucketInfo.ServerRoot, compName, bucketInfo.OS, Client.Utility.UserDetails.GetUserDetailsObj().sProfilename, out bucketInfoResponse, out bucketError);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCReplaceViewModel.AdoptPCLocation " + ex.Message.ToString());
                bucketError = BucketCreationError.OperationFailed;
            }
            return bucketError;
        }
        private void LocationCreated(BucketInfo bucketInfo, BucketInfo bucketInfoResponse, BucketCreationError error)
        {
            try
            {
                // Hidden before any branch runs, so the animation also goes away for any code
                // outside the five handled below. Such a code leaves the screen as it is.
                _modelObj.LoadingAnimVisibility = false;

                if (error == BucketCreationError.None)
                {
                    AdoptPCResultViewModel resultVM = ((AdoptPCResultViewModel)AdoptVMRepository.Get(typeof(AdoptPCResultViewModel)));
                    // The result screen receives the chosen device's nickname with "adopt", which
                    // makes it build the message that names both this computer and the device.
                    resultVM?.SetAdoptionDescription(ObjUtil.ProcessCompName(bucketInfo.NickName), "adopt");
                    RaiseChangeView(typeof(AdoptPCResultViewModel));

                    ObjUtil.Write_UITrace("Calling RemoteManageAdoptionRequestCommand , uname : " + GlobalOp.sUsername + ", pname : " + Client.Utility.UserDetails.GetUserDetailsObj().sProfilename + ", mid : YOUR_MANAGE_MACHINE_ID, did : " + bucketInfo.DeviceId + ", olddataNeeded : " + isOldDataRequired.ToString());
                    // The request carries the device's location and UID and the Skip/Continue
                    // choice. It is sent only after the server has accepted the adoption.
                    TCPClientWrapper.Instance.SendMessage(new RemoteManageAdoptionRequestCommand(GlobalOp.sUsername, GlobalOp.sprofilename, bucketInfo.Location, bucketInfo.UID, isOldDataRequired, bucketInfo.DeviceId, false));

                    // Both per-user profile entries are cleared by writing empty strings, here and
                    // in AdoptPCViewModel's success path alike.
                    ObjUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + GlobalOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "AdoptLogout", string.Empty);
                    ObjUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + GlobalOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "IS_DELETE_NOTIF_PENDING", string.Empty);
                }
                else if (error == BucketCreationError.Duplicate)
                {
                    AdoptPCRenameViewModel resultVM = ((AdoptPCRenameViewModel)AdoptVMRepository.Get(typeof(AdoptPCRenameViewModel)));
                    // The nickname is uppercased before it goes into the localized "already
                    // exists" text.
                    resultVM?.SetErrorDescription(string.Format(LocalizationUtility.GetLocalizedMessage("LBL_ADOPTPC_EXISTS"), ObjUtil.ProcessCompName(bucketInfo.NickName.ToUpperInvariant())));
                    RaiseChangeView(typeof(AdoptPCRenameViewModel));
                }
                else if (error == BucketCreationError.EncryptionVerificationFailed)
                {
                    AdoptPCRenameViewModel resultVM = ((AdoptPCRenameViewModel)AdoptVMRepository.Get(typeof(AdoptPCRenameViewModel)));
                    resultVM?.SetErrorDescription(string.Format(LocalizationUtility.GetLocalizationString("LBL_ADOPTPC_ENCFAILED"), ObjUtil.ProcessCompName(bucketInfo.NickName.ToUpperInvariant())));
                    RaiseChangeView(typeof(AdoptPCRenameViewModel));
                    // Encryption failure is the only branch that also raises
                    // ShowPvtKeyViewFromAdopt, after the view change.
                    RaiseShowPvtView();
                }
                else if (error == BucketCreationError.OperationFailed)
                {
                    AdoptPCRenameViewModel resultVM = ((AdoptPCRenameViewModel)AdoptVMRepository.Get(typeof(AdoptPCRenameViewModel)));
                    // OperationFailed is also what AdoptPCLocation returns when it catches an
                    // exception, so local failures end up with this message too.
                    resultVM?.SetErrorDescription(string.Format(LocalizationUtility.GetLocalizationString("LBL_ADOPTPC_NETWORKERR"), ObjUtil.ProcessCompName(bucketInfo.NickName.ToUpperInvariant())));
                    RaiseChangeView(typeof(AdoptPCRenameViewModel));
                }
                else if (error == BucketCreationError.OperationTimeout)
                {
                    AdoptPCRenameViewModel resultVM = ((AdoptPCRenameViewModel)AdoptVMRepository.Get(typeof(AdoptPCRenameViewModel)));
                    resultVM?.SetErrorDescription(string.Format(LocalizationUtility.GetLocalizationString("LBL_ADOPTPC_UNKNOWNERR"), ObjUtil.ProcessCompName(bucketInfo.NickName.ToUpperInvariant())));
                    RaiseChangeView(typeof(AdoptPCRenameViewModel));
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCReplaceViewModel.LocationCreated " + ex.Message.ToString());
            }
        }
        private void RaiseChangeView(Type viewModelType)
        {
            // Does nothing if no handler is attached.
            ChangeView?.Invoke(viewModelType);
        }
        private void RaiseShowPvtView()
        {
            ShowPvtKeyViewFromAdopt?.Invoke();
        }
        /// <summary>
        /// AdoptPCViewModel.ReplaceDevice calls this before it switches to this screen. pcName is
        /// only displayed, while bktInfo drives the server call.
        /// </summary>
        public void SetAdoptionDescription(string pcName, BucketInfo bktInfo)
        {
            try
            {
                ModelObj.PCName = pcName;
                bucketInfo = bktInfo;

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCReplaceViewModel.SetAdoptionDescription " + ex.Message.ToString());
            }
        }
        #endregion
    }
}
