/*
 * Code-behind for the deprecated dual controller output's settings panel. The output instance is
 * supplied through the Output dependency property.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Telvatra.UI
{
    /// <summary>
    /// Interaction logic for TelvatraDualT4UControllerOutputSettings.xaml
    /// </summary>
    public partial class TelvatraDualT4UControllerOutputSettings : UserControl
    {
        public TelvatraDualT4UControllerOutputSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null by default. The output's SettingsControl property sets it to that output when it
        /// creates this control.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(Telvatra4UDualControllerOutput), typeof(TelvatraDualT4UControllerOutputSettings), new PropertyMetadata(null));
        public Telvatra4UDualControllerOutput Output
        {
            get { return (Telvatra4UDualControllerOutput)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }
    }
}
