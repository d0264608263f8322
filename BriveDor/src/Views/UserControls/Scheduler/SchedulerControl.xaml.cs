/*
 * Hosts the scheduler view, creating its own SchedulerViewModel as DataContext and applying a few
 * focus rules in code-behind. The mouse and button handlers move keyboard focus to particular
 * controls. The preview key handler asks IsChild whether the focused element sits under either
 * timer section in the visual tree, and it keeps Tab navigation inside those two sections.
 */
using BriveDor.Views.UserControls.Custom_Controls;
using BriveDor.ViewModels.Scheduler;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BriveDor.Views.UserControls.Scheduler
{

    public partial class SchedulerControl : UserControl
    {
        /// <summary>
        /// Defaults to Visible when neither a host nor a style sets a value.
        /// </summary>
        public static readonly DependencyProperty FullScreenExpandVisibilityProperty = DependencyProperty.Register(
  "FullScreenExpandVisibility", typeof(Visibility), typeof(SchedulerControl), 
  new FrameworkPropertyMetadata(Visibility.Visible));
        public Visibility FullScreenExpandVisibility
        {
            get { return (Visibility)this.GetValue(FullScreenExpandVisibilityProperty); }
            set { this.SetValue(FullScreenExpandVisibilityProperty, value); }
        }

        public SchedulerControl()
        {
            InitializeComponent();
            this.DataContext = new SchedulerViewModel();
        }

        private void LeftBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            BackUpSetComboBox.Focus();
        }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            SchedularItems.Focus();
        }

        private void OnSaveChangesClick(object sender, RoutedEventArgs e)
        {
            // Focus moves to the multiselect search box only when email is checked and the user
            // list holds exactly one item; otherwise focus is left where it was.
            if (chkEmail.IsChecked == true && m_multiselect.UserList.Items.Count == 1)
            {
                m_multiselect.m_searchTextBox.Focus();
            }
        }


        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Tab is marked handled, and so goes nowhere, whenever focus is outside both timer
                // sections; other keys always pass through.
                if (e.Key == Key.Tab)
                {
                    if (IsChild(Keyboard.FocusedElement))
                    {
                        e.Handled = false;
                    }
               
                    else
                    {
                        e.Handled = true;
                    }
                }
            }
            catch (Exception)
            {

            }

        }
        private bool IsChild(IInputElement focusedElement)
        {
            try
            {
                DependencyObject parent = focusedElement as DependencyObject;
                while (parent != null)
                {
                    if (parent == schedulerTimer || parent == simpleTimer)
                    {
                        return true;
                    }
                    // Climbs one visual parent at a time until a timer section or the root is
                    // reached; a throw during the walk is treated as outside.
                    parent = VisualTreeHelper.GetParent(parent);
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }

        }
    }
}
