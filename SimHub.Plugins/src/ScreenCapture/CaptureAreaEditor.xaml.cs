/*
 * Opens an on-screen editor for its BitmapCaptureTargetArea, hiding the hosting window while that
 * editor is open.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.ScreenCapture;

namespace SimHub.Plugins.ScreenCapture
{
    /// <summary>
    /// Logique d'interaction pour CaptureAreaEditor.xaml
    /// </summary>
    public partial class CaptureAreaEditor : UserControl
    {
        public CaptureAreaEditor()
        {
            InitializeComponent();
        }

        public BitmapCaptureTargetArea BitmapCaptureTargetArea
        {
            get { return (BitmapCaptureTargetArea)GetValue(BitmapCaptureTargetAreaProperty); }
            set { SetValue(BitmapCaptureTargetAreaProperty, value); }
        }

        public static readonly DependencyProperty BitmapCaptureTargetAreaProperty =
            DependencyProperty.Register("BitmapCaptureTargetArea", typeof(BitmapCaptureTargetArea), typeof(CaptureAreaEditor), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The same area object is passed rather than a copy, so saving in AreaPositionWindow
        /// changes it directly. It is assigned before Show because the editor reads it once its
        /// handle is created; the hosting window is shown again when the editor closes.
        /// </summary>
        private void EditAreaOnScreen(object sender, RoutedEventArgs e)
        {
            AreaPositionWindow apw = new AreaPositionWindow();
            apw.BitmapCaptureTargetArea = this.BitmapCaptureTargetArea;
            var sw = Window.GetWindow(this);
            sw.Hide();
            apw.Show();
            apw.Closed += (s, a) =>
            {
                sw.Show();
            };
        }
    }
}
