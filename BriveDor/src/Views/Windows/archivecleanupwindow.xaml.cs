/*
 * Hosts the archive cleanup dialog. The constructor binds it to an ArchiveCleanupViewModel built
 * from the selected items and closes the window when that model raises its close event, and keys
 * either run the model's cleanup command or close the window.
 */
using BriveDor.ViewModels.Backup;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace BriveDor.Views.Windows
{
    /// <summary>
    /// Interaction logic for ArchiveCleanupWindow.xaml
    /// </summary>
    public partial class ArchiveCleanupWindow
    {
        public ArchiveCleanupWindow(List<string> lstSelectedItems)
        {
            InitializeComponent();
            ArchiveCleanupViewModel viewModel = new ArchiveCleanupViewModel(lstSelectedItems);
            viewModel.ArchiveCleanupWindowCloseReceived += new ArchiveCleanupViewModel.ArchiveCleanupWindowOpenHandler(Vm_SyncCloseRecieved);
            DataContext = viewModel;
            // Focusing the window once it is loaded lets Window_KeyUp receive keys without a click
            // first.
            Loaded += (s, e) => { Keyboard.Focus(this); };
        }

        private void Vm_SyncCloseRecieved()
        {
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }


        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // An owner left disabled while the dialog was open is enabled again as the dialog
            // closes.
            if (!Owner.IsEnabled)
                Owner.IsEnabled = true;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter, or Key.System held with C, runs the cleanup command; Escape, or Key.System
            // with S, closes. Every key is marked handled, and any exception here is dropped.
            try
            {
                if ((Keyboard.IsKeyDown(Key.System)) && (Keyboard.IsKeyDown(Key.C)) || e.Key == Key.Return)
                {
                    (this.DataContext as ArchiveCleanupViewModel).ArchiveCleanupNowCommand.Execute(null);
                    Keyboard.ClearFocus();
                }
                else if ((Keyboard.IsKeyDown(Key.System)) && (Keyboard.IsKeyDown(Key.S)) || e.Key == Key.Escape)
                {
                    this.Close();
                    Keyboard.ClearFocus();
                }
                e.Handled = true;
            }
            catch (Exception )
            {
            }
        }
    }
}
