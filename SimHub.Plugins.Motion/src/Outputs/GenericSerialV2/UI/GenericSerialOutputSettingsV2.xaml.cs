/*
 * Settings panel for the generic serial output, bound to its output through a dependency property;
 * the protocol button opens the protocol editor dialog on the same output instance.
 */
using System.Windows;
using System.Windows.Controls;
namespace SimHub.Plugins.Motion.Outputs.GenericSerialV2.UI
{
    public partial class GenericSerialOutputSettingsV2 : UserControl
    {
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(GenericSerialOutputV2), typeof(GenericSerialOutputSettingsV2), new PropertyMetadata(null));
        public GenericSerialOutputSettingsV2()
        {
            this.InitializeComponent();
        }
        public GenericSerialOutputV2 Output
        {
            get => (GenericSerialOutputV2)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }

        /// <summary>
        /// Hands the dialog this panel's output, so edits act directly on the live settings, and
        /// awaits the dialog owned by this control.
        /// </summary>
        private async void EditProtocol_Click(object sender, RoutedEventArgs e)
        {
            var window = new GenericSerialOutputSettingsProtocol() { Output = Output };
            await window.ShowDialogWindowAsync(this);
            
        }
    }
}
