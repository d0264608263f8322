using System.Windows;
using System.Windows.Controls;
using BriveDor.ViewModels.ActivityLog;

namespace BriveDor.Views.UserControls
{
    /// <summary>
    /// The activity log tab of the shell. The shell sets IsLastUpdateSelected (show the last
    /// backup's log) and IsUpdateRequested (reload the log) from ViewModelService.
    /// </summary>
    public partial class ActivityLogControl : UserControl
    {
        public static readonly DependencyProperty IsLastUpdateSelectedProperty = DependencyProperty.Register("IsLastUpdateSelected", typeof(bool), typeof(ActivityLogControl), new PropertyMetadata(false, OnIsLastUpdateSelectedChanged));
        public static readonly DependencyProperty IsUpdateRequestedProperty = DependencyProperty.Register("IsUpdateRequested", typeof(bool), typeof(ActivityLogControl), new PropertyMetadata(false, OnIsUpdateRequestedChanged));

        private readonly ActivityLogViewModel vm = new ActivityLogViewModel();

        public ActivityLogControl()
        {
            InitializeComponent();
            DataContext = vm;
            // The logs are read again each time the tab is shown.
            IsVisibleChanged += (s, e) => { if (IsVisible) vm.Reload(); };
        }

        public bool IsLastUpdateSelected
        {
            get { return (bool)GetValue(IsLastUpdateSelectedProperty); }
            set { SetValue(IsLastUpdateSelectedProperty, value); }
        }

        public bool IsUpdateRequested
        {
            get { return (bool)GetValue(IsUpdateRequestedProperty); }
            set { SetValue(IsUpdateRequestedProperty, value); }
        }

        /// <summary>Reloads and opens the newest log; cleared after, so the next request changes the value again.</summary>
        private static void OnIsLastUpdateSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ActivityLogControl control = (ActivityLogControl)d;
            if (!(bool)e.NewValue)
                return;
            control.vm.Reload();
            control.vm.OpenLast();
            control.SetCurrentValue(IsLastUpdateSelectedProperty, false);
        }

        /// <summary>Reloads the logs; cleared after, so the next request changes the value again.</summary>
        private static void OnIsUpdateRequestedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ActivityLogControl control = (ActivityLogControl)d;
            if (!(bool)e.NewValue)
                return;
            control.vm.Reload();
            control.SetCurrentValue(IsUpdateRequestedProperty, false);
        }
    }
}
