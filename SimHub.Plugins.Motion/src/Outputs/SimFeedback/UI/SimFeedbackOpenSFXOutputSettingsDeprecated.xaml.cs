/*
 * Settings view that SimFeedbackOpenSFXOutput.SettingsControl creates, setting Output to the
 * output instance. Output is a WPF dependency property that stays null until then.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.SimFeedback.UI
{
    /// <summary>
    /// Interaction logic for SimFeedbackOpenSFXOutputSettingsDeprecated.xaml
    /// </summary>
    public partial class SimFeedbackOpenSFXOutputSettingsDeprecated : UserControl
    {
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(
            nameof(Output),
            typeof(SimFeedbackOpenSFXOutput),
            typeof(SimFeedbackOpenSFXOutputSettingsDeprecated),
            new PropertyMetadata(default(SimFeedbackOpenSFXOutput)));

        /// <summary>
        /// Output is assigned by object initializer after this constructor returns, so
        /// InitializeComponent runs while Output is still null.
        /// </summary>
        public SimFeedbackOpenSFXOutputSettingsDeprecated()
        {
            InitializeComponent();
        }

        public SimFeedbackOpenSFXOutput Output
        {
            get { return (SimFeedbackOpenSFXOutput)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }
    }
}
