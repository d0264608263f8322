/*
 * The body of a restore choice dialog, bound to a VMwareRestoreViewModel supplied by the caller.
 * Each button sets IsConfirmed before it raises its event, so OkClicked and CancelClicked handlers
 * can already read the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ServerBackup.VMWare;

namespace BriveDor.Views.UserControls.Tab_Popup.VMWare
{
    /// <summary>
    /// Interaction logic for SameVMNewVM.xaml
    /// </summary>
    public partial class SameVMNewVM : UserControl
    {
        public SameVMNewVM(VMwareRestoreViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
        public event EventHandler OkClicked;
        public event EventHandler CancelClicked;
        /// <summary>
        /// True only after OK; Cancel and the close button both set it back to false.
        /// </summary>
        public bool IsConfirmed { get; private set; }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.IsConfirmed = true;
            OkClicked?.Invoke(this, EventArgs.Empty);
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.IsConfirmed = false;
            CancelClicked?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Acts exactly like Cancel by raising CancelClicked, because there is no separate close
        /// event.
        /// </summary>
        private void Close_Button_click(object sender, RoutedEventArgs e)
        {
            this.IsConfirmed = false;
            CancelClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
