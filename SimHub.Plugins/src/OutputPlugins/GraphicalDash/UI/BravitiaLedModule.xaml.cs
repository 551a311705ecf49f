/*
 * WPF user control code-behind that exposes two dependency properties: an RGB LED driver under
 * "LedsEditor" and a settings object under "Settings". The XAML layout and the parent can bind to
 * them, both default to null, and the constructor only loads the XAML.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using System.Windows;
using System.Windows.Controls;
using SimHub.Plugins.DataPlugins.RGBDriver;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logique d'interaction pour BravitiaLedModule.xaml
    /// </summary>
    public partial class BravitiaLedModule : UserControl
    {
        /// <summary>
        /// Registered with a null default and no change callback, so setting it only updates
        /// whatever binds to it.
        /// </summary>
        public static readonly DependencyProperty LedsEditorProperty =
            DependencyProperty.Register("LedsEditor", typeof(RGBLedsDriver),
                typeof(BravitiaLedModule), new PropertyMetadata(null));

        public static readonly DependencyProperty SettingsProperty =
            DependencyProperty.Register("Settings", typeof(BravitiaLedModuleSettings),
                typeof(BravitiaLedModule), new PropertyMetadata(null));

        public BravitiaLedModule()
        {
            this.InitializeComponent();
        }
        public RGBLedsDriver LedsEditor
        {
            get => (RGBLedsDriver)GetValue(LedsEditorProperty);
            set => SetValue(LedsEditorProperty, value);
        }
        public BravitiaLedModuleSettings Settings
        {
            get => (BravitiaLedModuleSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }
    }
}
