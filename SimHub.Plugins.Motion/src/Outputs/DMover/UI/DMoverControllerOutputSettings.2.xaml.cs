/*
 * Code-behind for the settings panel that exposes the output being edited as the Output dependency
 * property, which SettingsControl assigns when it creates the panel.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.DMover.UI
{
    /// <summary>
    /// Continuation logic for DMoverControllerOutputSettings.xaml
    /// </summary>
    public partial class DMoverControllerOutputSettings : UserControl
    {
        /// <summary>
        /// Defaults to null until SettingsControl assigns the output; no change callback is
        /// registered.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(DMoverControllerOutput), typeof(DMoverControllerOutputSettings), new PropertyMetadata(null));

        public DMoverControllerOutputSettings()
        {
            InitializeComponent();
        }

        public DMoverControllerOutput Output { get => (DMoverControllerOutput)GetValue(OutputProperty); set => SetValue(OutputProperty, value); }
    }
}
