/*
 * Code-behind for the settings panel. It exposes the output as a dependency property so the XAML
 * can bind to it, and it turns the motion device off when the disable button is clicked.
 */
using SimHub.Plugins.UI;
using System.IO.Ports;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.PTActuatorsCAN.UI
{
    /// <summary>
    /// Interaction logic for PTActuatorsCANOutputSettings.xaml
    /// </summary>
    public partial class PTActuatorsCANOutputSettings : UserControl
    {
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register("Output", typeof(PTActuatorsCANOutput), typeof(PTActuatorsCANOutputSettings), new PropertyMetadata(null));

        public PTActuatorsCANOutputSettings()
        {
            InitializeComponent();
        }

        public PTActuatorsCANOutput Output
        {
            get { return (PTActuatorsCANOutput)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        /// <summary>
        /// Output must already be set, because it is dereferenced without a null check.
        /// </summary>
        private void disableOutput_Click(object sender, RoutedEventArgs e)
            => Output.MotionDevice.IsEnabled = false;
    }
}
