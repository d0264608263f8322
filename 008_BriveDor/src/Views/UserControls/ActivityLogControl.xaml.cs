using System.Windows;
using System.Windows.Controls;

namespace BriveDor.Views.UserControls
{
    /// <summary>
    /// The activity log tab of the shell. The shell sets IsLastUpdateSelected (show the last
    /// backup's log) and IsUpdateRequested (reload the log) from ViewModelService.
    /// </summary>
    public partial class ActivityLogControl : UserControl
    {
        public static readonly DependencyProperty IsLastUpdateSelectedProperty = DependencyProperty.Register("IsLastUpdateSelected", typeof(bool), typeof(ActivityLogControl));
        public static readonly DependencyProperty IsUpdateRequestedProperty = DependencyProperty.Register("IsUpdateRequested", typeof(bool), typeof(ActivityLogControl));

        public ActivityLogControl()
        {
            InitializeComponent();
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
    }
}
