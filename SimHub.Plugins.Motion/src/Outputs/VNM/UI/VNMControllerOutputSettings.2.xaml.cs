/*
 * WPF code-behind for the VNM settings view, which exposes the output it edits as a dependency
 * property so XAML bindings can reach that output and update when it is replaced.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.VNM.UI
{
    /// <summary>
    /// Interaction logic for VNMControllerOutputSettings.xaml
    /// </summary>
    public partial class VNMControllerOutputSettings : UserControl
    {
        public VNMControllerOutputSettings() {
            InitializeComponent();
        }

        /// <summary>
        /// The default is null, so bindings through Output show nothing until the owner assigns it,
        /// as VNMControllerOutput.SettingsControl does.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(
            nameof(Output), typeof(VNMControllerOutput), typeof(VNMControllerOutputSettings),
            new PropertyMetadata(default(VNMControllerOutput)));

        public VNMControllerOutput Output {
            get => (VNMControllerOutput) GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }
    }
}
