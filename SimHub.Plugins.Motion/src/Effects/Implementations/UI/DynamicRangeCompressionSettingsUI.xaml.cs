/*
 * Exposes a bindable Settings value of type IDynamicRangeCompressionSettings for this control's
 * XAML to bind against. It stays null until a host assigns or binds it, and the constructor only
 * loads the declared layout.
 */
using SimHub.Plugins.Motion.Effects.Base.Settings;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.Effects.Implementations.UI
{
    /// <summary>
    /// Interaktionslogik für DynamicRangeCompressionSettingsUI.xaml
    /// </summary>
    public partial class DynamicRangeCompressionSettingsUI : UserControl
    {
        /// <summary>
        /// This is registered under the Settings name, so bindings and the CLR wrapper below read
        /// and write the same entry.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register(
            nameof(Settings), typeof(IDynamicRangeCompressionSettings), typeof(DynamicRangeCompressionSettingsUI), new PropertyMetadata(default(IDynamicRangeCompressionSettings))
        );

        public IDynamicRangeCompressionSettings Settings
        {
            get => (IDynamicRangeCompressionSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public DynamicRangeCompressionSettingsUI()
        {
            InitializeComponent();
        }
    }
}
