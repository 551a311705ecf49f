namespace SimHub.Plugins.Motion.Outputs.Telvatra.UI
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SpikeLimiter.xaml
    /// </summary>
    public partial class SpikeLimiter : UserControl
    {

        public SpikeLimiter()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null by default, and no change callback is registered, so the control reacts only
        /// through bindings.
        /// </summary>
        public SpikeSettings SpikeSettings
        {
            get { return (SpikeSettings)GetValue(SpikeSettingsProperty); }
            set { SetValue(SpikeSettingsProperty, value); }
        }


        // Using a DependencyProperty as the backing store for SpikeSettings.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SpikeSettingsProperty =
            DependencyProperty.Register("SpikeSettings", typeof(SpikeSettings), typeof(SpikeLimiter), new PropertyMetadata(null));


    }

}
