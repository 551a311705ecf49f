/*
 * Code-behind for the open-hardware controller settings view; it exposes the output as a
 * dependency property so XAML can bind to it.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Telvatra.UI
{
    /// <summary>
    /// Interaction logic for TelvatraAMCOpenHardwareControllerOutputSettings.xaml
    /// </summary>
    public partial class TelvatraAMCOpenHardwareControllerOutputSettings : UserControl
    {
        /// <summary>
        /// Typed to the concrete open-hardware output and registered without metadata, so it
        /// defaults to null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register(
                nameof(Output),
                typeof(TelvatraAMCOpenHardwareControllerOutput),
                typeof(TelvatraAMCOpenHardwareControllerOutputSettings));

        public TelvatraAMCOpenHardwareControllerOutput Output
        {
            get => (TelvatraAMCOpenHardwareControllerOutput)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }


        public TelvatraAMCOpenHardwareControllerOutputSettings()
        {
            InitializeComponent();
        }
    }
}
