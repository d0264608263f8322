/*
 * Runs the first adoption screen, where the user either registers this computer as a new device or
 * picks an existing device to take over. Both paths show a loading animation, run the server call
 * in a background task and end in LocationCreated. There the shared isAdoptionSelected flag
 * decides the name shown and whether an adoption request is sent. Some picks of a Windows device
 * are handed to AdoptPCReplaceViewModel instead, so the user can choose about old data. Results
 * and errors are shown by switching to the result or rename screen, which are fetched from
 * AdoptVMRepository.
 */
using IDComponent.BackupRestore;
using IDComponent.TCP;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;
using IxteZo.AdoptPC;
using System;
using System.Linq;
using System.Threading.Tasks;
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.LoginProcess.AdoptPC
{
    public class AdoptPCViewModel : BaseViewModel, IAdoptViewModel
    {
        #region Events
        public event ChangeViewEventHandler ChangeView;
        public event CloseWindowEventHandler CloseWindow;
        public event ShowPvtKeyViewHandler ShowPvtKeyViewFromAdopt;
        #endregion

        #region Variable
        /// <summary>
        /// True for the replace path and false for the new-device path. It is set by the command
        /// handlers and read by CreateLocation and LocationCreated, so it has to be set before
        /// either of those runs.
        /// </summary>
        bool isAdoptionSelected;
        #endregion

        #region Properties
        AdoptPCModel _modelObj;
        AdoptHeaderViewModel _headerVM;
        private RelayCommand _addNewDevice;
        private RelayCommand<ComboBoxItemDeviceID> _continueCommand;

        public AdoptPCModel ModelObj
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
                // Every adoption screen shares one header instance, so it is rebound to this
                // screen's model on each read.
                _headerVM.ModelObj = _modelObj.Header;
                return _headerVM;
            }
            set
            {
                _headerVM = value;
                RaisePropertyChanged("HeaderVM");
            }
        }

        public RelayCommand AddNewDeviceCommand
        {
            get
            {
                if (_addNewDevice == null)
                {
                    _addNewDevice = new RelayCommand(AddNewDevice);
                }
                return _addNewDevice;
            }

            set
            {
                _addNewDevice = value;
            }
        }

        public RelayCommand<ComboBoxItemDeviceID> ContinueCommand
        {
            get
            {
                if (_continueCommand == null)
                {
                    _continueCommand = new RelayCommand<ComboBoxItemDeviceID>(ReplaceDevice);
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
        public AdoptPCViewModel()
        {
            // Must come before the HeaderVM lines, because the HeaderVM getter dereferences
            // _modelObj.Header.
            ModelObj = new AdoptPCModel();
            HeaderVM = AdoptVMRepository.Get(typeof(AdoptHeaderViewModel)) as AdoptHeaderViewModel;
            // This screen passes null as its previous view.
            HeaderVM.SetPreviousView(null);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// new pc button click - This method calls the API and create new backup set and raised the event in order to call the main window
        /// </summary>
        /// <param name="obj"></param>
        public void AddNewDevice(object obj)
        {
            try
            {
                // Cleared first so that CreateLocation takes the create branch.
                isAdoptionSelected = false;
                _modelObj.LoadingAnimVisibility = true;

                string nickName = string.Empty;
                // The nickname is read from IBMPC.txt in the user's folder. If it is missing or
                // empty, the DNS host name is used.
                ObjUtil.Read_File(GlobalOp.sAppPath + IBCOMMON + "\\" + GlobalOp.sUsername + "\\", "IBMPC.txt", ref nickName);
                nickName = string.IsNullOrEmpty(nickName) ? System.Net.Dns.GetHostName() : nickName;
                CreateLocation(null, nickName);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCViewModel.AddNewDevice " + ex.Message.ToString());
            }
        }

        public void ReplaceDevice(ComboBoxItemDeviceID device)
        {
            try
            {
                // Set even when device is null. In that case nothing else happens and no animation
                // is shown.
                isAdoptionSelected = true;
                if (device != null)
                {
                    ComboBoxItemDeviceID item = device as ComboBoxItemDeviceID;
                    string apndDeviceId = device.DeviceID;
                    // The picked device id goes through ObjUtil.AppendDeviceId before it is sent
                    // to the server.
                    apndDeviceId = ObjUtil.AppendDeviceId(apndDeviceId);
                    // For Location, only the part before the first ">>>" is kept, and empty pieces
                    // are dropped. For example, "Home>>>x" becomes "Home", ">>>x" becomes "x", and
                    // "" becomes string.Empty.
                    BucketInfo bktInfo =
                        new BucketInfo()
                        {
                            NickName = device.NickName,
                            ServerRoot = device.ServerRoot,
                            DeviceId = apndDeviceId,
                            OS = Util.GetOperatingSystem(),
                            CreationTime = device.BucketCreationTime,
                            IPAddress = device.IpAddress,
                            Location = device.Location.Split(new string[] { ">>>" }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty,
                            UID = device.UID
                        };
                    // Only a non-empty location that is neither "na" nor the other listed value
                    // (compared in lower case) can lead to the replace screen.
                    if(!string.IsNullOrEmpty(bktInfo.Location) && bktInfo.Location.ToLowerInvariant()!="na" && bktInfo.Location.ToLowerInvariant() != "bangalore")
                    {
                        // If the picked device reports no OS, or an OS containing "windows" or
                        // "microsoft", the user is asked about old data.
                        if (item.OperatingSystem == null || string.IsNullOrEmpty(item.OperatingSystem) || item.OperatingSystem.ToLowerInvariant().Contains("windows") || item.OperatingSystem.ToLowerInvariant().Contains("microsoft"))
                        {
                            ObjUtil.Write_UITrace("[ADOPTION] ask user to pull data, " + bktInfo.Location.ToLowerInvariant());
                            ((AdoptPCReplaceViewModel)AdoptVMRepository.Get(typeof(AdoptPCReplaceViewModel)))?.SetAdoptionDescription(ObjUtil.ProcessCompName(bktInfo.NickName.ToUpperInvariant()), bktInfo);
                            RaiseChangeView(typeof(AdoptPCReplaceViewModel));
                            // Returns without calling the server, because the replace screen makes
                            // its own AdoptPC call after Skip or Continue.
                            return;
                        }
                    }
                    // Every other pick is adopted at once without old data, and LocationCreated
                    // sends false as the old-data flag.
                    ObjUtil.Write_UITrace("[ADOPTION] Skipped pulling data, " + bktInfo.Location.ToLowerInvariant());
                    _modelObj.LoadingAnimVisibility = true;
                    CreateLocation(bktInfo);                                        
                }   
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCViewModel.ReplaceDevice " + ex.Message.ToString());
            }
        }

        private void CreateLocation(BucketInfo bucketInfo = null, string nickName = "")
        {
            try
            {
                if (isAdoptionSelected)
                {
                    BucketInfo bucketInfoResponse = null;
                    // The out argument writes the captured local, and the continuation reads that
                    // local only after AdoptPCLocation has returned. err.Result carries the error
                    // code.
                    Task.Run(() => AdoptPCLocation(bucketInfo, out bucketInfoResponse)).ContinueWith(err => LocationCreated(bucketInfo, bucketInfoResponse, err.Result));
                }
                else
                {
                    // For a new device, bucketInfo is null and no response object is passed on.
                    // LocationCreated therefore takes its name from the stored computer name
                    // instead.
                    Task.Run(()=> CreateNewLocation(nickName)).ContinueWith(err=> LocationCreated(bucketInfo, null, err.Result));
                }

            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCViewModel.CreateLocation " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// Same server adoption call as the replace screen. A caught exception returns
        /// OperationFailed.
        /// </summary>
        private BucketCreationError AdoptPCLocation(BucketInfo bucketInfo, out BucketInfo bucketInfoResponse)
        {
            BucketCreationError bucketError = BucketCreationError.None;
            // An out parameter must be assigned on every path, including the catch path.
            bucketInfoResponse = new BucketInfo();
            try
            {
                string compName = ObjUtil.GetCompName(GlobalOp.sUsername);
                BucketManagement bktMgmt = new BucketManagement(Environment.UserName);
                bktMgmt.AdoptPC(GlobalOp.sUsername, bucketInfo.DeviceId, bucketInfo.ServerRoot, compName, bucketInfo.OS, Client.Utility.UserDetails.GetUserDetailsObj().sProfilename, out bucketInfoResponse, out bucketError);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCViewModel.AdoptPCLocation " + ex.Message.ToString());
                bucketError = BucketCreationError.OperationFailed;
            }
            return bucketError;
        }

        private BucketCreationError CreateNewLocation(string nickName)
        {
            BucketCreationError bucketError = BucketCreationError.None;

            try
            {
                BucketManagement bktMgmt = new BucketManagement(Environment.UserName);

                Client.Utility.GlobalOperation objGloalOperation = new Client.Utility.GlobalOperation();
                string OSType = Util.GetOperatingSystem();
                BucketInfo bucketInfo;
                // The name is saved and UpdateNickName is sent only when the API returns true. The
                // returned code is whatever the API wrote to bucketError. For example, a nickName
                // of " my pc " is stored and sent as "MY PC".
                if (bktMgmt.CreateNewBucket_API(objGloalOperation.sUsername, nickName, OSType, objGloalOperation.sprofilename,out bucketInfo, out bucketError))
                {
                    ObjUtil.SetCompName(objGloalOperation.sUsername, nickName.Trim().ToUpper(),false);
                    TCPClientWrapper.Instance.SendMessage(new UpdateNickName(objGloalOperation.sUsername, nickName.Trim().ToUpper(), string.Empty));
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCViewModel.CreateNewLocation " + ex.Message.ToString());
                bucketError = BucketCreationError.OperationFailed;
            }
            return bucketError;
        }
        private void LocationCreated(BucketInfo bucketInfo = null, BucketInfo bucketInfoResponse= null, BucketCreationError error = BucketCreationError.None)
        {
            try
            {
                // Hidden before the branches, so a code outside the five handled below only hides
                // the animation.
                _modelObj.LoadingAnimVisibility = false;

                string compName = string.Empty;
                string opType = string.Empty;
                // Create uses the stored computer name, or else the host name, in upper case.
                // Adopt uses the picked device's nickname in upper case, which needs a non-null
                // bucketInfo.
                if (!isAdoptionSelected)
                {
                    opType = "create";
                    compName = ObjUtil.GetCompName(GlobalOp.sUsername) ;
                    compName = string.IsNullOrEmpty(compName) ? System.Net.Dns.GetHostName().ToUpperInvariant() : compName.ToUpperInvariant();
                }
                else {
                    opType = "adopt";
                    compName = bucketInfo.NickName.ToUpperInvariant(); 
                }


                if (error == BucketCreationError.None)
                {
                    // Both per-user profile entries are cleared by writing empty strings.
                    ObjUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + GlobalOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "AdoptLogout", string.Empty);
                    ObjUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + GlobalOp.sUsername + "\\", IBWINSERVERINI, ELMERAIDRIVE, "IS_DELETE_NOTIF_PENDING", string.Empty);

                    //To update new MPC name in local db xml.
                    string UserDataPath = ObjUtil.GetPortablePath(ObjUtil.APPDATA_PATH, BackupSetType.BackupData) + GlobalOp.sUsername + "\\";
                    // The server root of the user's current device info is passed to the update.
                    ObjUtil.UpdateMPCNameInLocalDBXML(ObjUtil.GetDeviceInfo(GlobalOp.sUsername).ServerRoot, UserDataPath, GlobalOp.sUsername, compName);


                    ((AdoptPCResultViewModel)AdoptVMRepository.Get(typeof(AdoptPCResultViewModel))).SetAdoptionDescription(ObjUtil.ProcessCompName(compName), opType);
                    // The name is passed through ProcessCompName and sent to the result screen
                    // together with opType.
                    RaiseChangeView(typeof(AdoptPCResultViewModel));

                    //To trigger adopt/replace command when old data is not required
                    if (isAdoptionSelected)
                    {
                        // The old-data flag is always false here, because this call is reached
                        // only when ReplaceDevice skipped the replace screen.
                        ObjUtil.Write_UITrace("Calling RemoteManageAdoptionRequestCommand from AdoptPC , uname : " + GlobalOp.sUsername + ", pname : " + Client.Utility.UserDetails.GetUserDetailsObj().sProfilename + ", mid : YOUR_MANAGE_MACHINE_ID, did : " + bucketInfo.DeviceId + ", olddataNeeded : " + false.ToString());
                        TCPClientWrapper.Instance.SendMessage(new RemoteManageAdoptionRequestCommand(GlobalOp.sUsername, GlobalOp.sprofilename, bucketInfo.Location, bucketInfo.UID, false, bucketInfo.DeviceId, false));
                    }
                }
                else if (error == BucketCreationError.Duplicate)
                {
                    ((AdoptPCRenameViewModel)AdoptVMRepository.Get(typeof(AdoptPCRenameViewModel)))?.SetAdoptionDescription();
                    // For a duplicate, the rename screen is set up by SetAdoptionDescription with
                    // no arguments, unlike the fixed error messages below.
                    RaiseChangeView(typeof(AdoptPCRenameViewModel));
                }
                else if (error == BucketCreationError.EncryptionVerificationFailed)
                {
                    // opName is "created" for a new device and "replaced" for an adoption. For
                    // example, a failed create for "OFFICE" reads "Your computer 'OFFICE' could
                    // not be created due to encryption verification failure."
                    string opName = !isAdoptionSelected ? "created" : "replaced";
                    ((AdoptPCRenameViewModel)AdoptVMRepository.Get(typeof(AdoptPCRenameViewModel)))?.SetErrorDescription("Your computer '" + ObjUtil.ProcessCompName(compName.Trim().ToUpperInvariant()) + "' could not be "+ opName + " due to encryption verification failure. Please try again.");
                    RaiseChangeView(typeof(AdoptPCRenameViewModel));
                    // Encryption failure is the only branch that also raises
                    // ShowPvtKeyViewFromAdopt, after the view change.
                    RaiseShowPvtView();
                }
                else if (error == BucketCreationError.OperationFailed)
                {
                    string opName = !isAdoptionSelected ? "created" : "replaced";
                    ((AdoptPCRenameViewModel)AdoptVMRepository.Get(typeof(AdoptPCRenameViewModel)))?.SetErrorDescription("Your computer '" + ObjUtil.ProcessCompName(compName.Trim().ToUpperInvariant()) + "' could not be "+ opName + " due to unreachable network. Please try again.");
                    RaiseChangeView(typeof(AdoptPCRenameViewModel));
                }
                else if (error == BucketCreationError.OperationTimeout)
                {
                    string opName = !isAdoptionSelected ? "created" : "replaced";
                    ((AdoptPCRenameViewModel)AdoptVMRepository.Get(typeof(AdoptPCRenameViewModel)))?.SetErrorDescription("Your computer '" + ObjUtil.ProcessCompName(compName.Trim().ToUpperInvariant()) + "' could not be "+ opName + ". Please try again.");
                    RaiseChangeView(typeof(AdoptPCRenameViewModel));
                }
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCViewModel.LocationCreated " + ex.Message.ToString());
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
        #endregion
    }
}
