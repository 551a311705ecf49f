/*
 * Code-behind for the output's settings panel; the output being edited is held in the Output
 * dependency property, which the output sets when it builds this control.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.DMover.UI
{
    /// <summary>
    /// Logique d'interaction pour DMoverControllerOutputSettings.xaml
    /// </summary>
    public partial class DMoverControllerOutputSettings : UserControl
    {
        public DMoverControllerOutputSettings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered without metadata, so it defaults to null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(nameof(Output), typeof(DMoverControllerOutput), typeof(DMoverControllerOutputSettings));
        public DMoverControllerOutput Output
        {
            get => (DMoverControllerOutput)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }
    }
}
