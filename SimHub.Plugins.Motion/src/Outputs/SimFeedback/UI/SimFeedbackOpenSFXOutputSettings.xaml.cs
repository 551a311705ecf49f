/*
 * Settings view typed for the OpenSFX output, with Output held as a WPF dependency property that
 * defaults to null. The output's own SettingsControl builds
 * SimFeedbackOpenSFXOutputSettingsDeprecated instead of this view.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.SimFeedback.UI
{
    /// <summary>
    /// Interaction logic for SimFeedbackOpenSFXOutputSettings.xaml
    /// </summary>
    public partial class SimFeedbackOpenSFXOutputSettings : UserControl
    {
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(
            nameof(Output),
            typeof(SimFeedbackOpenSFXOutput),
            typeof(SimFeedbackOpenSFXOutputSettings),
            new PropertyMetadata(default(SimFeedbackOpenSFXOutput)));

        public SimFeedbackOpenSFXOutputSettings()
        {
            InitializeComponent();
        }

        public SimFeedbackOpenSFXOutput Output
        {
            // Reads and writes go through the dependency property store, so WPF bindings see every
            // change.
            get { return (SimFeedbackOpenSFXOutput)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }
    }
}
