/*
 * Code-behind for a welcome overlay that gets the plugin settings through a bindable dependency
 * property and, when its primary button is clicked, marks the welcome as dismissed in those
 * settings.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Interaction logic for WelcomeLayer.xaml
    /// </summary>
    public partial class WelcomeLayer : UserControl
    {
        public WelcomeLayer()
        {
            this.InitializeComponent();
            // Keep the layer out of the way in the designer
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                this.Visibility = Visibility.Collapsed;
            }
        }

        public Simhub.Plugins.Motion.Settings.MotionPluginSettings MotionPluginSettings
        {
            get { return (Simhub.Plugins.Motion.Settings.MotionPluginSettings)GetValue(MotionPluginSettingsProperty); }
            set { SetValue(MotionPluginSettingsProperty, value); }
        }

        public static readonly DependencyProperty MotionPluginSettingsProperty =
            DependencyProperty.Register(nameof(MotionPluginSettings), typeof(Simhub.Plugins.Motion.Settings.MotionPluginSettings), typeof(WelcomeLayer), new PropertyMetadata(null));

        private void SHButtonPrimary_Click(object sender, RoutedEventArgs e)
        {
            // Needs MotionPluginSettings to be set first, since it defaults to null; the handler
            // only changes the settings flag and does not hide the layer itself.
            MotionPluginSettings.WelcomeLayerDismissed = true;
        }
    }
}
