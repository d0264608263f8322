/*
 * Confirmation control bound to a HyperVRestoreViewModel that the caller supplies. OK and Cancel
 * record the choice in IsConfirmed and then raise OkClicked or CancelClicked for the host.
 */
namespace BriveDor.Views.UserControls.Tab_Popup.HyperV
{
    using BriveDor.ViewModels.ServerBackup.Hyperv;
    using System;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SameVMNewVM.xaml
    /// </summary>
    public partial class SameVMNewVM : UserControl
    {
        /// <summary>
        /// False until a button is clicked. Each click handler sets it before raising its event, so
        /// subscribers can read the choice.
        /// </summary>
        public bool IsConfirmed { get; private set; }

        public event EventHandler OkClicked;
        public event EventHandler CancelClicked;
        public SameVMNewVM(HyperVRestoreViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
        }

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
