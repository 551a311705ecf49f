/*
 * Settings view for the Motion4Sim output, holding the output in a WPF dependency property so the
 * markup can bind to it. The output's SettingsControl creates a new view and sets this property
 * each time it is read.
 */
using SimHub.Plugins.Motion.Ui;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Outputs.Motion4sim.UI
{
    public partial class Motion4simControllerOutputSettings : UserControl
    {
        /// <summary>
        /// Defaults to null until the output assigns itself.
        /// </summary>
        public static readonly DependencyProperty OutputProperty = DependencyProperty.Register("Output", typeof(Motion4simControllerOutput), typeof(Motion4simControllerOutputSettings), new System.Windows.PropertyMetadata(null));
        public Motion4simControllerOutputSettings()
        {
            this.InitializeComponent();
        }

        public Motion4simControllerOutput Output
        {
            get => (Motion4simControllerOutput)GetValue(OutputProperty);
            set => SetValue(OutputProperty, value);
        }
    }
}
