/*
 * Code-behind for the generic serial output settings view. Its Output dependency property holds
 * the output instance given by GenericSerialOutput.SettingsControl, so bindings in the view can
 * reach the output and its settings.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Outputs.GenericUDP;
using WelraLix;

namespace SimHub.Plugins.Motion.Outputs.GenericSerial.UI
{
    public partial class GenericSerialOutputSettings : UserControl
    {
        public GenericSerialOutputSettings()
        {
            InitializeComponent();
        }

        public GenericSerialOutput Output
        {
            get => (GenericSerialOutput) GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }

        /// <summary>
        /// Registered with empty metadata, so there is no change callback and the default is null.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(nameof(Output), typeof(GenericSerialOutput), typeof(GenericSerialOutputSettings), new PropertyMetadata());
    }
}
