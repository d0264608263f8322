/*
 * Backs a small window with two buttons, Close and Proceed, each of which closes the window passed
 * in as the command parameter. Restore stays false unless Proceed runs, so after the window closes
 * it records which button was used. IsCloseBtnVisible is fixed by the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.BaseViewModels;
using IDComponent.Utility;
using IDUserControlLib.ViewModels.Commands;

namespace BriveDor.ViewModels.ServerBackup.ExchangeServer
{
    class ExchangeServerRestoreStepsViewModel : BaseViewModel
    {
        public RelayCommand CloseCommand { get; set; }
        public RelayCommand ProceedCommand { get; set; }
        private bool restore;
        public bool Restore
        {
            get
            {
                return restore;
            }
            set
            {
                restore = value;
                RaisePropertyChanged("Restore");
            }
        }
        private bool isCloseBtnVisible;
        public bool IsCloseBtnVisible
        {
            get
            {
                return isCloseBtnVisible;
            }
            set
            {
                isCloseBtnVisible = value;
                RaisePropertyChanged("IsCloseBtnVisible");
            }
        }
        /// <summary>
        /// Both commands' can-execute checks return true, so the buttons are never disabled by
        /// these commands. Restore is reset to false here so every new window starts without a
        /// choice.
        /// </summary>
        public  ExchangeServerRestoreStepsViewModel(bool isCloseBtnVisible)
        {
            CloseCommand = new RelayCommand(o => CloseCommandExecute(o), o => { return true; });
            ProceedCommand = new RelayCommand(o => ProceedCommandExecute(o), o => { return true; });
            Restore = false;
            this.IsCloseBtnVisible = isCloseBtnVisible;
        }

        /// <summary>
        /// The command parameter is expected to be the window itself; it is cast to Window before
        /// being closed.
        /// </summary>
        private void CloseCommandExecute(object o)
        {
            Window.GetWindow(o as Window).Close();
        }

        private void ProceedCommandExecute(object o)
        {
            // Restore is set before the window closes, so it is already true when the window has
            // gone.
            Restore = true;
            Window.GetWindow(o as Window).Close();
        }
    }
}
