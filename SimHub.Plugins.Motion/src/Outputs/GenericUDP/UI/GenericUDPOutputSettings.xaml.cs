/*
 * Code-behind for the generic UDP output settings view. Its Output dependency property holds the
 * output instance given by GenericUDPOutput.SettingsControl, so the view's bindings can reach that
 * output.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.GenericUDP.UI
{
    public partial class GenericUDPOutputSettings : UserControl
    {
        public GenericUDPOutputSettings()
        {
            InitializeComponent();
        }

        public GenericUDPOutput Output
        {
            get => (GenericUDPOutput) GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }

        /// <summary>
        /// Empty metadata: the default is null and there is no change callback.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(nameof(Output), typeof(GenericUDPOutput), typeof(GenericUDPOutputSettings), new PropertyMetadata());
    }
}
