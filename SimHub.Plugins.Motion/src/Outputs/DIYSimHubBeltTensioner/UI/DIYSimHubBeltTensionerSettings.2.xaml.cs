using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.UI;

namespace SimHub.Plugins.Motion.Outputs.DIYSimHubBeltTensioner.UI
{
    /// <summary>
    /// Interaction logic for DIYSimHubBeltTensionnerSettings.xaml
    /// </summary>
    public partial class DIYSimHubBeltTensionerSettings : UserControl
    {
        public DIYSimHubBeltTensionerSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DIYSimHubBeltTensionerOutput.SettingsControl assigns this when it builds the control, so
        /// it stays null only when the control is created elsewhere.
        /// </summary>
        public DIYSimHubBeltTensionerOutput Output
        {
            get { return (DIYSimHubBeltTensionerOutput)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Output.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register("Output", typeof(DIYSimHubBeltTensionerOutput), typeof(DIYSimHubBeltTensionerSettings), new PropertyMetadata(null));
    }
}
