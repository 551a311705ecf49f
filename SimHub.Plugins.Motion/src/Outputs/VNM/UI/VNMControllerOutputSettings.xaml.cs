/*
 * WPF code-behind for a settings user control that holds the VNM output it edits in an Output
 * dependency property, so the control's XAML bindings can reach that output.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.VNM.UI
{
    /// <summary>
    /// Logique d'interaction pour VNMControllerOutputSettings.xaml
    /// </summary>
    public partial class VNMControllerOutputSettings : UserControl
    {
        /// <summary>
        /// Registered with a null default, so Output stays null until a caller sets it, as
        /// VNMControllerOutput.SettingsControl does.
        /// </summary>
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register("Output", typeof(VNMControllerOutput), typeof(VNMControllerOutputSettings), new PropertyMetadata(null));

        public VNMControllerOutputSettings()
        {
            InitializeComponent();
        }

        public VNMControllerOutput Output
        {
            get => (VNMControllerOutput)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }
    }
}
