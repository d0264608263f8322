/*
 * Hosts the adopt-PC window and switches its content between view models kept in
 * AdoptVMRepository. The constructor registers a header and a home view model and shows the home
 * one. Each view model raises ChangeView, CloseWindow or ShowPvtKeyViewFromAdopt, which this class
 * handles by swapping CurrentVM, disposing the repository and closing, or showing the private-key
 * view. Once the private-key view has been shown, the next ChangeView closes the window instead of
 * switching.
 */
using IDComponent.Utility;
using System;
using System.Collections.Generic;
using System.Windows;

namespace BriveDor.ViewModels.LoginProcess.AdoptPC
{
    public class AdoptPCWindowViewModel : BaseViewModels.BaseViewModel
    {
        #region Properties

        #region Public 

        /// <summary>
        /// This must be set before an AdoptPCViewModel becomes CurrentVM. If it is null, FindAll
        /// throws, and ChangeView logs the error.
        /// </summary>
        public List<ComboBoxItemDeviceID> DeviceIDs { get; set; }

        private IAdoptViewModel _currentVM;
        #endregion

        #endregion

        public AdoptPCWindowViewModel()
        {
            try
            {
                AdoptHeaderViewModel headerVM = new AdoptHeaderViewModel();
                // The header never becomes CurrentVM, so its events are subscribed here.
                SubcribeToEvents(headerVM);
                AdoptVMRepository.Add(typeof(AdoptHeaderViewModel), headerVM);
                AdoptVMRepository.Add(typeof(AdoptPCHomeViewModel), new AdoptPCHomeViewModel());
                CurrentVM = AdoptVMRepository.Get(typeof(AdoptPCHomeViewModel));
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCWindowViewModel.AdoptPCWindowViewModel " + ex.Message.ToString());
            }
        }

        #region Events

        public event CloseWindowEventHandler WindowClosed;
        public event ShowPvtKeyViewHandler ShowPvtKeyView;

        #endregion

        public IAdoptViewModel CurrentVM
        {
            get
            {
                return _currentVM;
            }
            set
            {
                _currentVM = value;

                AdoptPCViewModel viewModel = _currentVM as AdoptPCViewModel;
                //Only desktop bucket is needed here to display in Select device dropdown for Adopt PC process
                if (viewModel != null)
                    viewModel.ModelObj.DeviceIDs = DeviceIDs.FindAll(x => x.IsDesktopBucket);

                // SubcribeToEvents removes each handler before adding it, so showing the same view
                // model again does not attach duplicates.
                SubcribeToEvents(_currentVM);
                RaisePropertyChanged("CurrentVM");
            }
        }

        public Action Close { get; set; }
        public bool IsPvtKeyViewVisible { get; set; } = false;

        private void SubcribeToEvents(IAdoptViewModel viewModel)
        {
            viewModel.ChangeView -= ChangeView;
            viewModel.ChangeView += ChangeView;

            viewModel.CloseWindow -= CloseWindow;
            viewModel.CloseWindow += CloseWindow;

            viewModel.ShowPvtKeyViewFromAdopt -= ShowPvtEncView;
            viewModel.ShowPvtKeyViewFromAdopt += ShowPvtEncView;
        }

        private void ChangeView(Type viewModelType)
        {
            try
            {
                // After the private-key view has been shown, any request to change the view closes
                // the window.
                if (IsPvtKeyViewVisible)
                    CloseWindow(null);
                else
                    CurrentVM = AdoptVMRepository.Get(viewModelType);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCWindowViewModel.ChangeView " + ex.Message.ToString());
            }
        }

        private void CloseWindow(Window window)
        {
            try
            {
                // Close must be set before this runs. If it is null, the exception is logged and
                // WindowClosed is not raised.
                AdoptVMRepository.Dispose();
                Close.Invoke();
                WindowClosed?.Invoke(window);
            }
            catch (Exception ex)
            {
                ObjUtil.Write_UITrace("Error in AdoptPCWindowViewModel.CloseWindow " + ex.Message.ToString());
            }
        }

        private void ShowPvtEncView()
        {
            IsPvtKeyViewVisible = true;
            ShowPvtKeyView?.Invoke();
        }
    }
}
