/*
 * Code-behind for a hexapod simulator panel: the settings arrive through a bindable dependency
 * property, and a button resets the simulated pose.
 */
using SimHub.Plugins.Motion.Geometry.Common.Hexapods;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Geometry.G6Stewart.UI
{
    /// <summary>
    /// Interaction logic for HexapodConfigurationSimulator.xaml
    /// </summary>
    public partial class HexapodConfigurationSimulator : UserControl
    {
        /// <summary>
        /// The default is null until a binding or a caller supplies settings.
        /// </summary>
        public static readonly DependencyProperty HexapodSettingsProperty =
        DependencyProperty.Register("HexapodSettings", typeof(IHexapodSettings), typeof(HexapodConfigurationSimulator), new PropertyMetadata(null));

        public IHexapodSettings HexapodSettings
        {
            get { return (IHexapodSettings)GetValue(HexapodSettingsProperty); }
            set { SetValue(HexapodSettingsProperty, value); }
        }
        public HexapodConfigurationSimulator()
        {
            InitializeComponent();
        }

        

        /// <summary>
        /// HexapodSettings must be set before this button is clicked; the reset itself is passed on
        /// to its SixDofInput.
        /// </summary>
        private void resetPose_click(object sender, RoutedEventArgs e)
        {
            HexapodSettings.SixDofInput.ResetPose();
        }
    }
}
