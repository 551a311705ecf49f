/*
 * Settings view for the eight-axis controller output. Output is stored as a WPF dependency
 * property that defaults to null. The output's SettingsControl fills it with the output instance
 * when it builds the view.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Motion4sim.UI
{
    /// <summary>
    /// Interaction logic for Motion4simControllerOutputSettings.xaml
    /// </summary>
    public partial class Motion4simControllerOutputSettings : UserControl
    {
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register(
            nameof(Output),
            typeof(Motion4simControllerOutput),
            typeof(Motion4simControllerOutputSettings),
            new PropertyMetadata(default(Motion4simControllerOutput)));

        /// <summary>
        /// The object initializer in SettingsControl assigns Output only after this constructor
        /// returns, so InitializeComponent runs while Output is still null.
        /// </summary>
        public Motion4simControllerOutputSettings()
        {
            InitializeComponent();
        }

        public Motion4simControllerOutput Output
        {
            get { return (Motion4simControllerOutput)GetValue(OutputProperty); }
            set { SetValue(OutputProperty, value); }
        }
    }
}
