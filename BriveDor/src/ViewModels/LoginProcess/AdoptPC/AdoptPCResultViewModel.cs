/*
 * Shows the final confirmation after a computer has been created or has adopted an existing
 * device. SetAdoptionDescription fills the message from the calling screen's outcome. The close
 * command raises CloseWindow and then sets three ViewModelService flags for later steps. The
 * header comes from AdoptVMRepository and is rebound to this screen's header model on each read.
 */
using IxteZo.AdoptPC;
using System;
using System.Windows;

using System.Net;
using BriveDor.ViewModels.Utility;
using IDUserControlLib.ViewModels.Utility;
using IDUserControlLib.ViewModels.Commands;
using BriveDor.ViewModels.ViewModelServices;
using BriveDor.ViewModels.BaseViewModels;

namespace BriveDor.ViewModels.LoginProcess.AdoptPC
{
    public class AdoptPCResultViewModel : BaseViewModel, IAdoptViewModel
    {
        #region Events
        public event ChangeViewEventHandler ChangeView;
        public event CloseWindowEventHandler CloseWindow;
        public event ShowPvtKeyViewHandler ShowPvtKeyViewFromAdopt;
        #endregion

        #region Properties        
        AdoptHeaderViewModel _headerVM;
        AdoptResultModel _modelObj;
        RelayCommand<Window> _closeCommand;
        public AdoptHeaderViewModel HeaderVM
        {
            get
            {
                // The shared header instance is pointed at this screen's header model whenever it
                // is read.
                _headerVM.ModelObj = ModelObj.Header;
                return _headerVM;
            }
            set
            {
                _headerVM = value;
                RaisePropertyChanged("HeaderVM");
            }
        }

        public AdoptResultModel ModelObj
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

        public RelayCommand<Window> CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                {
                    _closeCommand = new RelayCommand<Window>(RaiseCloseWindow);
                }
                return _closeCommand;
            }

            set
            {
                _closeCommand = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// AdoptPCResult screen handling view model
        /// </summary>
        public AdoptPCResultViewModel()
        {
            // ModelObj is assigned before HeaderVM, because the HeaderVM getter reads
            // ModelObj.Header.
            ModelObj = new AdoptResultModel();
            HeaderVM = AdoptVMRepository.Get(typeof(AdoptHeaderViewModel)) as AdoptHeaderViewModel;
        }
        #endregion
        #region private Methods
        private void RaiseCloseWindow(Window window)
        {
            // The window is handed to the handlers first, and the service flags are set
            // afterwards.
            CloseWindow?.Invoke(window);
            // The computer was added or took over a location: the device step reads it back.
            ViewModelService.Instance.IsAdoptionSuccessful = true;
            ViewModelService.Instance.IsVisualCueVisibleFromAdoptPC = true;
            ViewModelService.Instance.IsBackUpVisualCueVisible = true;
        }
        public void SetAdoptionDescription(String nickName, string opType)
        {
            try
            {
                string compName = ObjUtil.GetCompName(CurrentUserData.Username);
                // Falls back to the machine's DNS host name when no computer name is stored for
                // the user.
                compName = string.IsNullOrEmpty(compName) ? Dns.GetHostName() : compName;

                // "adopt" names this computer and the adopted device, and "create" names only the
                // new one. Any other opType leaves Message unchanged.
                if (opType == "adopt")
                {
                    ModelObj.Message = string.Format(LocalizationUtility.GetLocalizationString("MSG_ADOPTPC_READY"), ObjUtil.ProcessCompName(compName.ToUpperInvariant()), nickName);
                }
                else if (opType == "create")
                {
                    ModelObj.Message = string.Format(LocalizationUtility.GetLocalizationString("MSG_ADOPTPC_YOURCOMP"), nickName);
                }
                
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCResultViewModel.SetAdoptionDescription " + ex.Message.ToString());
            }
        }
        #endregion
    }
}
