using SimHub.Plugins.DataPlugins.RGBDriver.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Telvatra.UI
{
    /// <summary>
    /// Interaction logic for TelvatraAMCControllerOutputSettings.xaml
    /// </summary>
    public partial class TelvatraAMCControllerOutputSettings : UserControl
    {
        /// <summary>
        /// Typed to the interface, so any output implementing it fits. Defaults to null with no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty OutputProperty =
            DependencyProperty.Register(
                nameof(Output),
                typeof(ITelvatraControllerOutputBase),
                typeof(TelvatraAMCControllerOutputSettings));


        /// <summary>
        /// Named after its type, so XAML binds to the path TelvatraControllerOutputSettingsBase.
        /// Typed to the shared base, so both 4- and 7-output settings fit. Nothing here keeps it
        /// consistent with Output.
        /// </summary>
        public static readonly DependencyProperty TelvatraControllerOutputSettingsBaseProperty =
            DependencyProperty.Register(
                nameof(TelvatraControllerOutputSettingsBase),
                typeof(TelvatraControllerOutputSettingsBase),
                typeof(TelvatraAMCControllerOutputSettings));

        public ITelvatraControllerOutputBase Output
        {
            get => (ITelvatraControllerOutputBase)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }
        /// <summary>
        /// WPF bindings bypass this wrapper, so it must stay a plain GetValue/SetValue pair.
        /// </summary>
        public TelvatraControllerOutputSettingsBase TelvatraControllerOutputSettingsBase
        {
            get => (TelvatraControllerOutputSettingsBase)GetValue(TelvatraControllerOutputSettingsBaseProperty);
            set => SetValue(TelvatraControllerOutputSettingsBaseProperty, value);
        }

        public TelvatraAMCControllerOutputSettings()
        {
            InitializeComponent();
        }

    }
}
