/*
 * Holds a MotionEffectSettingsBase for the speed boost markup, so any settings type deriving from
 * that base can be bound here.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für SpeedBoostSettingsUI.xaml
    /// </summary>
    public partial class SpeedBoostSettingsUI : UserControl
    {
        /// <summary>
        /// Passing SetValue a value that is not a MotionEffectSettingsBase makes WPF throw, because
        /// the registered property type is checked on each assignment.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            nameof(Settings), typeof(MotionEffectSettingsBase), typeof(SpeedBoostSettingsUI), new PropertyMetadata(default(MotionEffectSettingsBase))
        );

        public MotionEffectSettingsBase Settings
        {
            get => (MotionEffectSettingsBase)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public SpeedBoostSettingsUI()
        {
            InitializeComponent();
        }
    }
}
