/*
 * A user control whose freeze and unfreeze click handlers write FreezeCapture on the settings
 * object supplied through its dependency property. Unlike the plugin's freeze actions, the
 * handlers set the flag directly, so no freeze status message is triggered. Both handlers need the
 * property to be set before a click.
 */
using SimHub.Plugins.Styles;
using System.Windows;
using System.Windows.Controls;

namespace Simhub.Plugins.SimuLight.UI
{
    /// <summary>
    /// Interaction logic for FreezeStatus.xaml
    /// </summary>
    public partial class FreezeStatus : UserControl
    {
        public FreezeStatus()
        {
            InitializeComponent();
        }

        public Models.SimuLightSettings SimuLightSettings
        {
            get { return (Models.SimuLightSettings)GetValue(SimuLightSettingsProperty); }
            set { SetValue(SimuLightSettingsProperty, value); }
        }

        /// <summary>
        /// Registered with a null default; the click handlers dereference the value without
        /// checking it.
        /// </summary>
        public static readonly DependencyProperty SimuLightSettingsProperty =
            DependencyProperty.Register("SimuLightSettings", typeof(Models.SimuLightSettings), typeof(FreezeStatus), new PropertyMetadata(null));

        private void unfreeze_click(object sender, RoutedEventArgs e)
        {
            SimuLightSettings.FreezeCapture = false;
        }

        private void freeze_click(object sender, RoutedEventArgs e)
        {
            SimuLightSettings.FreezeCapture = true;
        }
    }
}
