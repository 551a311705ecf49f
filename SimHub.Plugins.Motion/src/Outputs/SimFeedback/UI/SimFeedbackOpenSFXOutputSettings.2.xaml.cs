/*
 * Two WPF settings views for the OpenSFX output, each with its own Output dependency property
 * defaulting to null. The output's SettingsControl creates the Deprecated variant, so that is the
 * view shown for this output.
 */
using SimHub.Plugins.Motion.Ui;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.SimFeedback.UI
{
    public partial class SimFeedbackOpenSFXOutputSettingsDeprecated : UserControl
    {
        /// <summary>
        /// Registered with the Deprecated class as owner; the other class registers a separate
        /// property of the same name, so the two never share a value.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(SimFeedbackOpenSFXOutput), typeof(SimFeedbackOpenSFXOutputSettingsDeprecated), new System.Windows.PropertyMetadata(null));
        public SimFeedbackOpenSFXOutputSettingsDeprecated()
        {
            this.InitializeComponent();
        }

        public SimFeedbackOpenSFXOutput Output
        {
            get => (SimFeedbackOpenSFXOutput)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }
    }

    public partial class SimFeedbackOpenSFXOutputSettings : UserControl
    {
               /// <summary>
               /// Same shape as above, with this class as owner type.
               /// </summary>
               public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(SimFeedbackOpenSFXOutput), typeof(SimFeedbackOpenSFXOutputSettings), new System.Windows.PropertyMetadata(null));

        public SimFeedbackOpenSFXOutputSettings()
        {
            this.InitializeComponent();
        }

        public SimFeedbackOpenSFXOutput Output
        {
            get => (SimFeedbackOpenSFXOutput)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }
    }
}
