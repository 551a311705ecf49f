/*
 * A user control that holds an LED module's settings so its XAML can show the connection status;
 * it has no logic beyond the property and InitializeComponent.
 */
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    /// <summary>
    /// Logica di interazione per LedButtonsModuleConnectionStatus.xaml
    /// </summary>
    public partial class LedButtonsModuleConnectionStatus : UserControl
    {
        /// <summary>
        /// The default is null, so bindings in the XAML see no settings until the host sets this
        /// property.
        /// </summary>
        public static readonly DependencyProperty SettingsProperty = DependencyProperty.Register("Settings", typeof(LedModuleSettings), typeof(LedButtonsModuleConnectionStatus), new PropertyMetadata(null));
        public LedModuleSettings Settings
        {
            get => (LedModuleSettings)GetValue(SettingsProperty);
            set => SetValue(SettingsProperty, value);
        }

        public LedButtonsModuleConnectionStatus()
        {
            InitializeComponent();
        }
    }
}
