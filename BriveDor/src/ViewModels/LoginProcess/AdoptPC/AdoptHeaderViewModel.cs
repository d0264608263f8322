/*
 * Backs the title bar shared by the adopt-PC pages. Its close command either asks the host to
 * switch to another adopt page or closes the adopt window and returns to login, and its help
 * command opens a help page. Which close path runs depends on the AdoptHeaderModel it currently
 * holds. SetPreviousView arms navigation by setting CanGotoView and a target ViewType. The home
 * and rename view models replace ModelObj with their own header model whenever their HeaderVM
 * property is read. Navigation and closing are only reported through the ChangeView and
 * CloseWindow events, so nothing visible happens unless the host handles them.
 */
using IxteZo.AdoptPC;
using IDUserControlLib.ViewModels.Commands;
using System;
using System.Windows;

namespace BriveDor.ViewModels.LoginProcess.AdoptPC
{
    public class AdoptHeaderViewModel : BaseViewModels.BaseViewModel, IAdoptViewModel
    {
        #region Objects
        private AdoptHeaderModel _modelObj;
        private RelayCommand<Window> _closeCommand;
        private RelayCommand _helpCommand;
        #endregion
        #region Properties
        /// <summary>
        /// The pages' HeaderVM getters overwrite this with their own header model, so CanGotoView,
        /// ViewType and CloseBtnEnabled read here belong to whichever page read HeaderVM last.
        /// </summary>
        public AdoptHeaderModel ModelObj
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
        /// Created lazily on first read; the Window passed as the command parameter is forwarded to
        /// CloseWindow handlers when the close path is taken.
        /// </summary>
        public RelayCommand<Window> CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand<Window>(CloseClicked);
                return _closeCommand;
            }
            set
            {
                _closeCommand = value;
            }
        }

        public RelayCommand HelpCommand
        {
            get
            {
                if (_helpCommand == null)
                    _helpCommand = new RelayCommand(HelpClicked);
                return _helpCommand;
            }
            set
            {
                _helpCommand = value;
            }
        }
        #endregion
        public AdoptHeaderViewModel()
        {
            ModelObj = new AdoptHeaderModel();
        }

        #region Events
        public event ChangeViewEventHandler ChangeView;
        public event CloseWindowEventHandler CloseWindow;
        public event ShowPvtKeyViewHandler ShowPvtKeyViewFromAdopt;
        #endregion

        #region Command Methods

        void HelpClicked(object sender)
        {
            try
            {
                // A failure to open the help page is only traced, so the click then has no visible
                // effect.
                IDComponent.Utility.Util.OpenHelpUrl(string.Concat(IDComponent.Utility.Util.HelpURL, "add_new_device.htm"));
            }
            
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptHeaderViewModel.HelpClicked " + ex.Message.ToString());
            }
        }

        /// <summary>
        /// When CanGotoView is set the button acts as a back button; otherwise it ends the adoption
        /// flow and returns to login.
        /// </summary>
        private void CloseClicked(Window window)
        {
            if (ModelObj.CanGotoView)
            {
                SwitchView();
            }

            else
            {
                RaiseCloseWindow(window);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// A null ViewType, as left by SetPreviousView called with no argument, falls back to the
        /// adopt home page.
        /// </summary>
        void SwitchView()
        {
            if (ModelObj.ViewType != null)
            {
                RaiseChangeView(ModelObj.ViewType);
            }
            else
            {
                RaiseChangeView(typeof(AdoptPCHomeViewModel));
            }
        }

        void RaiseCloseWindow(Window window)
        {
            try
            {
                if (CloseWindow != null)
                {
                    CloseWindow(window);
                }

                // Runs after the CloseWindow handlers, so they still see the old service flags. If
                // a handler throws, the catch only traces, and this profile write and the flag
                // updates below are skipped.
                ObjUtil.WriteUserProfile(GlobalOp.sAppPath + IBCOMMON + "\\" + Utility.CurrentUserData.Username + "\\", IBWINSERVERINI, ELMERAIDRIVE, "IsComputerDeleted", "0");
                ViewModels.ViewModelServices.ViewModelService.Instance.IsAdoptionSuccessful =  false;
                ViewModels.ViewModelServices.ViewModelService.Instance.IsDisconnect = true;
                ViewModels.ViewModelServices.ViewModelService.Instance.LoginScreenVisible = true;
            }
            catch(Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptHeaderViewModel.RaiseCloseWindow " + ex.Message.ToString());
            }
        }

        void RaiseChangeView(Type viewModelType)
        {
            if (ChangeView != null)
            {
                ChangeView(viewModelType);
            }
        }
        /// <summary>
        /// Turns the close button into navigation, so CloseClicked raises ChangeView instead of
        /// closing. Nothing in this class clears CanGotoView again; it stays set on this header
        /// model until other code resets it.
        /// </summary>
        public void SetPreviousView(Type viewType = null)
        {
            ModelObj.CanGotoView = true;
            ModelObj.ViewType = viewType;
        }
        #endregion
    }
}
