/*
 * WPF control whose XAML content is built by InitializeComponent; it exposes a pulse settings
 * object as a dependency property, so the view can be bound to one.
 */
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.Motion.Effects.Base.Settings;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for PulseShapeUI.xaml
    /// </summary>
    public partial class PulseShapeUI : UserControl
    {
        public PulseShapeUI()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Holds SimplePulseEffectSettings directly, not the adapter that SimplePulseEffectUI uses;
        /// the default is null.
        /// </summary>
        public static readonly DependencyProperty PulseSettingsProperty =
            DependencyProperty.Register(nameof(PulseSettings), typeof(SimplePulseEffectSettings), typeof(PulseShapeUI), new PropertyMetadata(default(SimplePulseEffectSettings)));
        public SimplePulseEffectSettings PulseSettings
        {
            get => (SimplePulseEffectSettings)GetValue(PulseSettingsProperty);
            set => SetValue(PulseSettingsProperty, value);
        }
    }
}
