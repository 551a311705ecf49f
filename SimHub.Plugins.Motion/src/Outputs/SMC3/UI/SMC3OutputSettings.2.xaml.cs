/*
 * Settings view for the SMC3 output. It holds the output instance in a WPF dependency property
 * that is null by default, and the output's SettingsControl getter sets it on each new view.
 */
using System.Windows.Controls;
using TaltaZa;
using SimHub.Plugins.Motion.Outputs.SMC3;
using SimHub.Plugins.Motion.Ui;

namespace SimHub.Plugins.Motion.Outputs.SMC3.UI
{
    public partial class SMC3OutputSettings : UserControl
    {
        public static readonly System.Windows.DependencyProperty OutputProperty = System.Windows.DependencyProperty.Register("Output", typeof(SMC3Output), typeof(SMC3OutputSettings), new System.Windows.PropertyMetadata(null));

        public SMC3OutputSettings()
        {
            this.InitializeComponent();
        }

        public SMC3Output Output
        {
            get => (SMC3Output)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }
    }
}
