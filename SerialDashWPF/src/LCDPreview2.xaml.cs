using System.Windows;
using System.Windows.Controls;

namespace SerialDashWPF
{
    /// <summary>
    /// Represents the second version of the LCD preview.
    /// </summary>
    public partial class LCDPreview2 : UserControl
    {
        /// <summary>
        /// The dependency property for the preview text.
        /// </summary>
        public static readonly DependencyProperty PreviewTextProperty =
              DependencyProperty.Register("PreviewText", typeof(string),
              typeof(LCDPreview2), new FrameworkPropertyMetadata(string.Empty,
              new PropertyChangedCallback(OnCurrentTimePropertyChanged)));

        /// <summary>
        /// Gets or sets the preview text.
        /// </summary>
        public string PreviewText
        {
            get { return (string)GetValue(PreviewTextProperty); }
            set { SetValue(PreviewTextProperty, value); }
        }

        /// <summary>
        /// This runs on every PreviewText change. A null value becomes empty text, and a fresh
        /// model replaces the DataContext, so all 80 cells rebind.
        /// </summary>
        private static void OnCurrentTimePropertyChanged(DependencyObject source,
          DependencyPropertyChangedEventArgs e)
        {
            var control = source as LCDPreview2;
            control.Dispatcher.Invoke(() =>
            {
                var model = new LCDPreview2Model(e.NewValue as string ?? "");
                control.PreviewItems.DataContext = model;
            });
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LCDPreview2"/> class.
        /// </summary>
        public LCDPreview2()
        {
            InitializeComponent();
            // Starting with empty text shows four rows of 20 blank cells before any PreviewText is
            // set.
            var model = new LCDPreview2Model("");
            PreviewItems.DataContext = model;
        }
    }
}
