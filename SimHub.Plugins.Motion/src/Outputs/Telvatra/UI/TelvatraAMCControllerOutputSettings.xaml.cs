namespace SimHub.Plugins.Motion.Outputs.Telvatra.UI
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TelvatraAMCControllerOutputSettings.xaml
    /// </summary>
    public partial class TelvatraAMCControllerOutputSettings : UserControl
    {
        public TelvatraAMCControllerOutputSettings()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Typed to the interface, so any Telvatra output implementing it can drive this panel. Null
        /// until set.
        /// </summary>
        public ITelvatraControllerOutputBase Output
        {
            get { return (ITelvatraControllerOutputBase)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Output.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register("Output", typeof(ITelvatraControllerOutputBase), typeof(TelvatraAMCControllerOutputSettings), new PropertyMetadata(null));

        /// <summary>
        /// Held apart from Output, so the panel binds to the shared settings directly. Both default
        /// to null and are set independently of each other.
        /// </summary>
        public TelvatraControllerOutputSettingsBase TelvatraControllerOutputSettingsBase
        {
            get { return (TelvatraControllerOutputSettingsBase)GetValue(TelvatraControllerOutputSettingsBaseProperty); }
            set { SetValue(TelvatraControllerOutputSettingsBaseProperty, value); }
        }


        // Using a DependencyProperty as the backing store for TelvatraControllerOutputSettingsBase.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TelvatraControllerOutputSettingsBaseProperty =
            DependencyProperty.Register("TelvatraControllerOutputSettingsBase", typeof(TelvatraControllerOutputSettingsBase), typeof(TelvatraAMCControllerOutputSettings), new PropertyMetadata(null));
    }


}
