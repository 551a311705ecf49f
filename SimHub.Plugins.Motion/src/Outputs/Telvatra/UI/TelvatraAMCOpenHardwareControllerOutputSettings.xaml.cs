namespace SimHub.Plugins.Motion.Outputs.Telvatra.UI
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for TelvatraAMCOpenHardwareControllerOutputSettings.xaml
    /// </summary>
    public partial class TelvatraAMCOpenHardwareControllerOutputSettings : UserControl
    {
        /// <summary>
        /// Panel class with the same name as the settings class in the parent namespace.
        /// </summary>
        public TelvatraAMCOpenHardwareControllerOutputSettings()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Null until the host sets it. It is typed to the open hardware output, so only that
        /// output binds here.
        /// </summary>
        public TelvatraAMCOpenHardwareControllerOutput Output
        {
            get { return (TelvatraAMCOpenHardwareControllerOutput)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Output.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register("Output", typeof(TelvatraAMCOpenHardwareControllerOutput), typeof(TelvatraAMCOpenHardwareControllerOutputSettings), new PropertyMetadata(null));
    }
}
