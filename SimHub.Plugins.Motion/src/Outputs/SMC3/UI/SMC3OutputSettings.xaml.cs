/*
 * Settings view for the SMC3 output. Output is a WPF dependency property, null by default, that
 * SMC3Output.SettingsControl sets to the output when building the view.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.SMC3.UI
{
    /// <summary>
    /// Interaction logic for SMC3OutputSettings.xaml
    /// </summary>
    public partial class SMC3OutputSettings : UserControl
    {
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(
            nameof(Output),
            typeof(SMC3Output),
            typeof(SMC3OutputSettings),
            new PropertyMetadata(default(SMC3Output)));

        public SMC3OutputSettings()
        {
            InitializeComponent();
        }

        public SMC3Output Output
        {
            // The cast holds because the property is registered with type SMC3Output.
            get { return (SMC3Output)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }
    }
}
