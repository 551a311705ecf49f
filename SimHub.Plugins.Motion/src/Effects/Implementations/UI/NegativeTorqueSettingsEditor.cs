/*
 * WPF control whose XAML content is built by InitializeComponent; it exposes the negative torque
 * settings it edits as a dependency property, so those settings can come from a binding.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for NegativeTorqueSettingsEditor.xaml
    /// </summary>
    public partial class NegativeTorqueSettingsEditor : UserControl
    {
        public NegativeTorqueSettingsEditor()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Typed as the interface, so any implementation of INegativeTorqueSettings can be bound;
        /// the default is null.
        /// </summary>
        public static readonly DependencyProperty NegativeTorqueSettingsProperty =
            DependencyProperty.Register(nameof(NegativeTorqueSettings), typeof(INegativeTorqueSettings), typeof(NegativeTorqueSettingsEditor), new PropertyMetadata(default(INegativeTorqueSettings)));

        public INegativeTorqueSettings NegativeTorqueSettings
        {
            get => (INegativeTorqueSettings)GetValue(NegativeTorqueSettingsProperty);
            set => SetValue(NegativeTorqueSettingsProperty, value);
        }
    }
}
