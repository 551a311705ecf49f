/*
 * Replay toolbar tied to the main model through a Model dependency property; its kiosk button asks
 * that model to lock kiosk mode.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Interaction logic for TopReplayControls.xaml
    /// </summary>
    public partial class TopReplayControls : UserControl
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(nameof(Model), typeof(SimHubWPF.MainModel), typeof(TopReplayControls), new PropertyMetadata(null));

        public SimHubWPF.MainModel Model
        {
            get { return (SimHubWPF.MainModel)GetValue(ModelProperty); }
            set { SetValue(ModelProperty, value); }
        }

        public TopReplayControls()
        {
            InitializeComponent();
        }

        /// <summary>
        /// With no Model assigned the click does nothing, since the call is null-conditional.
        /// </summary>
        private void btnKiosk_Click(object sender, RoutedEventArgs e)
        {
            Model?.LockKiosk();
        }
    }    
}
