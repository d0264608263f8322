/*
 * Code-behind for the main restore view. It creates its own RestoreViewModel, gives that view
 * model a reference back to this control, and subscribes to its event so the view model can ask
 * the view to run the restore-to-original confirmation flow. The same flow runs when the check box
 * is clicked. The flow needs a non-empty restore selection, shows a modal confirmation, and then
 * either starts the restore and writes "1" to the RestoreOrigLoc profile entry, or clears the
 * option and writes "0". The other handlers only move keyboard focus.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BriveDor.ViewModels;
using BriveDor.ViewModels.Restore;
using BriveDor.ViewModels.ViewModelServices;
using Client.Utility;
using IDComponent.Utility;
using IDComponent.AppResource;
using BriveDor.Views.Windows.Restore;
using BriveDor.ViewModels.Utility;
using IDUserControlLib.ViewModels.MessageBoxServices;
using IDUserControlLib.ViewModels.Utility;
using BriveDor.Views.Windows;
using System.Windows.Forms;

namespace BriveDor.Views.UserControls.Restore
{
    /// <summary>
    /// Interaction logic for RestoreMainControl.xaml
    /// </summary>
    public partial class RestoreMainControl : System.Windows.Controls.UserControl
    {
        public RestoreMainControl()
        {
            InitializeComponent();
            // The DataContext must be set before the event can fire, because OpenRtoWindow reads
            // its view model back from DataContext.
            RestoreViewModel myViewModel = new RestoreViewModel();
            this.DataContext = myViewModel;
            myViewModel.userControl = (RestoreMainControl)this;
            myViewModel.RaiseRtoWindowEvent += OpenRtoWindow;
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The click ignores the result and runs with showContinueButton left at false.
            OpenRtoWindow();
        }

        /// <summary>
        /// Returns true only when restore-to-original is checked, the selection is non-empty and
        /// the user confirms. Every other path returns false.
        /// </summary>
        private bool OpenRtoWindow(bool showContinueButton = false)
        {
            RestoreViewModel restoreViewModel = this.DataContext as RestoreViewModel;
            if (restoreViewModel.RestoreCommonGrid.IsRestoreToOrigChecked)
            {
                if(!CheckIfAnyFileFolderChecked())
                {
                    // The search flags are cleared on both paths, so a rejected selection also
                    // stops the in-progress state.
                    UnsetSearchInProgress();
                    return false;
                }
                UnsetSearchInProgress();
                RestoretoOriginalViewModel viewModel = new RestoretoOriginalViewModel();
                RestoretoOriginalConfirmationWindow confirmationWindow = new RestoretoOriginalConfirmationWindow(showContinueButton);
                confirmationWindow.DataContext = viewModel;
                confirmationWindow.Owner = Window.GetWindow(this);
                // The owner is disabled by hand while the dialog is open, and each branch below
                // enables it again after the dialog closes.
                confirmationWindow.Owner.IsEnabled = false;
                confirmationWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                // ShowDialog blocks until the dialog closes, so viewModel.Restore, read
                // afterwards, holds the user's answer.
                confirmationWindow.ShowDialog();
                // The three resource keys give the common folder, the profile file name and the
                // section used to store RestoreOrigLoc.
                string sCommonFolder = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBCOMMON");
                string sCommonBriveDorFile = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("IBWINIDRIVEINI");
                string sDecsection = IDComponent.AppResource.ResourceDictionary.Resources.GetResource("ELMERAIDRIVE");
                GlobalOperation oGlobalOperation = new GlobalOperation();
                Util oUtil = new Util(oGlobalOperation.sAppPath, oGlobalOperation.sEXEPath, Util.StripSpecialChars(oGlobalOperation.sprofilename));
                bool retflag = viewModel.Restore;
                if (retflag)
                {
                    confirmationWindow.Owner.IsEnabled = true;
                    restoreViewModel.RestoreNowButtonCommandExecute(null, false, "", true);
                    // The path is built as the app path, then the common folder, then a backslash.
                    // The file name is passed separately.
                    oUtil.WriteUserProfile(oGlobalOperation.sAppPath + sCommonFolder + "\\", sCommonBriveDorFile, sDecsection, "RestoreOrigLoc", "1");
                }
                else
                {
                    confirmationWindow.Owner.IsEnabled = true;
                    // Unchecking keeps the option in step with the declined confirmation.
                    restoreViewModel.IsRestoreToOrigChecked = false;
                    oUtil.WriteUserProfile(oGlobalOperation.sAppPath + sCommonFolder + "\\", sCommonBriveDorFile, sDecsection, "RestoreOrigLoc", "0");
                }
                return retflag;
            }
            return false;

        }

        /// <summary>
        /// Resets the three tree view models through the shared service instance, not through this
        /// control's DataContext.
        /// </summary>
        private void UnsetSearchInProgress()
        {
            RestoreViewModelService.Instance.RestoreVM.RestoreOnlineTreeVM.IsSearchInProgress = false;
            RestoreViewModelService.Instance.RestoreVM.RestoreWimlibLocalTreeVM.IsSearchInProgress = false;
            RestoreViewModelService.Instance.RestoreVM.RestoreExpressTreeVM.IsSearchInProgress = false;
        }

        private bool CheckIfAnyFileFolderChecked()
        {
            string sRestoreString = LocalizationUtility.GetLocalizationString("VISUALCUE_RESTORE_CONTENT_FOR_FILES");
            // An empty list for the current restore type means nothing is selected. In that case
            // the option is unchecked and an alert shows the localized message.
            if (RestoreViewModelService.Instance.GetRestroreList(RestoreViewModelService.Instance.RestoreVM.restoreType, "", "", "0", "").Count == 0)
            {
                RestoreViewModelService.Instance.RestoreVM.IsRestoreToOrigChecked = false;
                BriveDorMessageBoxForm.Show(sRestoreString, PopupType.AlertMessage);

                return false;
            }

            return true;
        }

        private void LeftGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Any key press in the left grid sends focus to the online radio button.
            rbtnOnline.Focus();
        }

        private void RightGrid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            RightGrid.Focus();
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void RightGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The null-conditional skips the focus call when the header control is absent.
            HeaderCommonControl?.comboBox.Focus();
        }

        private void LeftGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            rbtnOnline.Focus();
        }
    }
}
