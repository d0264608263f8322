/*
 * A reusable visual cue whose number, header, content text, triangle position and image are
 * dependency properties that can be bound or set from XAML. The four string properties default to
 * an empty string, so an unset one holds no null. ImageSource is registered without a default and
 * stays null until it is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace BriveDor.Views.UserControls
{
    /// <summary>
    /// Interaction logic for VisualCues.xaml
    /// </summary>
    public partial class VisualCues : UserControl
    {
        public VisualCues()
        {
            InitializeComponent();
        }

        public string Number
        {
            get { return (string)GetValue(NumberProperty); }
            set { SetValue(NumberProperty, value); }
        }

        /// <summary>
        /// Registered with VisualCues as its owner, so it can be set as an attribute or bound on
        /// any VisualCues element.
        /// </summary>
        public static readonly DependencyProperty NumberProperty =
                  DependencyProperty.Register(nameof(Number), typeof(string), typeof(VisualCues), new PropertyMetadata(string.Empty));

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty HeaderProperty =
                  DependencyProperty.Register(nameof(Header), typeof(string), typeof(VisualCues), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Declared as a string, it hides the object-typed Content inherited from UserControl, so
        /// code that reads Content through a UserControl or ContentControl reference gets the base
        /// property instead.
        /// </summary>
        public string Content
        {
            get { return (string)GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        public static readonly DependencyProperty ContentProperty =
                  DependencyProperty.Register(nameof(Content), typeof(string), typeof(VisualCues), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Accepts any string, because this control does not check the value.
        /// </summary>
        public string TrianglePosition
        {
            get { return (string)GetValue(TrianglePositionProperty); }
            set { SetValue(TrianglePositionProperty, value); }
        }
        public static readonly DependencyProperty TrianglePositionProperty =
                  DependencyProperty.Register(nameof(TrianglePosition), typeof(string), typeof(VisualCues), new PropertyMetadata(string.Empty));

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        /// <summary>
        /// Registered without metadata, so its value is null until an image source is assigned.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
                  DependencyProperty.Register(nameof(ImageSource), typeof(ImageSource), typeof(VisualCues));

    }
}
