/*
 * A confirmation control that records the user's answer in IsConfirmed and raises OkClicked or
 * CancelClicked, so whatever hosts it can close or continue.
 */
using BriveDor.ViewModels.ServerBackup.Hyperv;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls.Tab_Popup.HyperV
{
    /// <summary>
    /// Interaction logic for SameVMNewVM.xaml
    /// </summary>
    public partial class SameVMNewVM : UserControl
    {
        public bool IsConfirmed { get; private set; }

        public event EventHandler OkClicked;
        public event EventHandler CancelClicked;

        public SameVMNewVM(HyperVRestoreViewModel viewModel)
        {
            InitializeComponent();
            this.DataContext = viewModel; // Assigns the logic class to the UI
        }

        /// <summary>
        /// IsConfirmed is set before the event is raised, so handlers already see the new value.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = true;
            OkClicked?.Invoke(this, EventArgs.Empty);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = false;
            CancelClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
