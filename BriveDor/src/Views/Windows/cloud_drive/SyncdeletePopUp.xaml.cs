/*
 * A draggable pop-up window that closes when its SyncDeleteViewmodel reports a result. It stores
 * that result in _status, raises its own parameterless SyncWindowCloseEvent and then closes. While
 * closing it re-enables its owner if the owner was disabled.
 */
using BriveDor.ViewModels;
using System;
using System.Windows;
using System.Windows.Input;

namespace BriveDor.Views.Windows.cloud_drive
{
    /// <summary>
    /// Interaction logic for SyncdeletePopUp.xaml
    /// </summary>
    public partial class SyncdeletePopUp : Window
    {

        public bool _status=false;
        public SyncdeletePopUp()
        {
            InitializeComponent();

            SyncDeleteViewmodel vm = new SyncDeleteViewmodel();

            vm.SyncWindowCloseReceived += new SyncDeleteViewmodel.SyncDeleteWindowOpenHandler(this.Vm_SyncCloseRecieved);

            this.DataContext = vm;

        }

        public event SyncDeleteWindowOpenHandler SyncWindowCloseEvent;

        public delegate void SyncDeleteWindowOpenHandler();

        private void Vm_SyncCloseRecieved(bool status)
        {
            // _status is set before the event fires, so SyncWindowCloseEvent handlers read the
            // result from it; it stays false until the view model reports.
            _status = status;
            SyncWindowCloseEvent?.Invoke();
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // A missing Owner throws here and is swallowed, which leaves nothing to re-enable.
                if (this.Owner.IsEnabled == false)
                {
                    this.Owner.IsEnabled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var mainWindow = GetWindow(this);
                foreach (InputBinding inputBinding in this.InputBindings)
                {
                    mainWindow.InputBindings.Add(inputBinding);
                }
            }
            catch
            {
            }
        }
    }
}
