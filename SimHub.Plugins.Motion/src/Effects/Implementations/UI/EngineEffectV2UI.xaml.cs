/*
 * WPF control code-behind that exposes an EngineEffect instance as a dependency property named
 * EngineEffectSettings.
 */
using System.Windows;
using System.Windows.Controls;


namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaction logic for EngineEffectV2UI.xaml
    /// </summary>
    public partial class EngineEffectV2UI : UserControl
    {
        /// <summary>
        /// The registered name comes from nameof, so it stays equal to the CLR wrapper below; WPF
        /// uses this name to match bindings to the property.
        /// </summary>
        public static readonly DependencyProperty EngineEffectSettingsProperty = DependencyProperty.Register(
            (nameof(EngineEffectSettings)), typeof(EngineEffect), typeof(EngineEffectV2UI));

        public EngineEffectV2UI()
        {
            InitializeComponent();
        }


        public EngineEffect EngineEffectSettings
        {
            // The wrapper only forwards to GetValue and SetValue; logic placed here would be
            // bypassed when WPF sets the value through a binding.
            get => (EngineEffect)GetValue(EngineEffectSettingsProperty);
            set => SetValue(EngineEffectSettingsProperty, value);
        }
    }
}
