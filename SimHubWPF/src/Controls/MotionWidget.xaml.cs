/*
 * Home-screen widget for the motion plugin. GameLoaded runs at construction and on each game load,
 * and stores the motion plugin's settings object, not the plugin itself, in MotionPluginSettings.
 * The click handlers open the motion plugin's UI and the UIs of the three ShakeIt plugins.
 */
using SimHubWPF.Models.Homepage;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins;
using SimHub.Plugins.HomeWidgets;
using SimHub.Plugins.Motion;
using SimHub.Plugins.UI;
using System.Windows;
using System.Windows.Controls;

namespace SimHubWPF.Controls
{
    /// <summary>
    /// Logique d'interaction pour MotionWidget.xaml
    /// </summary>
    public partial class MotionWidget : UserControl
    {
        public static readonly DependencyProperty MotionPluginSettingsProperty = DependencyProperty.Register(
           nameof(MotionPluginSettings), typeof(MotionPluginSettings), typeof(MotionWidget));
        public static readonly DependencyProperty WidgetSettingsProperty = DependencyProperty.Register(
            nameof(WidgetSettings), typeof(WidgetSettings), typeof(MotionWidget));

  
        public MotionWidget()
        {
            InitializeComponent();
            // The weak subscription by event name lets the widget be collected while the plugin
            // manager lives on.
            WeakEventManager<PluginManagerEvents, System.EventArgs>.AddHandler(PluginManagerEvents.Instance, "GameLoaded", GameLoaded);
            // Run once so the settings are available before any game load.
            GameLoaded(null, null);

        }

        private void GameLoaded(object sender, System.EventArgs e)
        {
            // Invoke sets the dependency property on the UI thread that owns it, whichever thread
            // raised the event.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The null-conditional chain yields null when either the plugin manager or the
                // motion plugin is absent, so bindings on this property then see null.
                MotionPluginSettings = PluginManager.Instance?.GetPlugin<MotionPlugin>()?.MotionPluginSettings;
            });
        }

        /// <summary>
        /// These three handlers open the same plugin UIs as FeedbackWidget's buttons of the same
        /// names, through fully qualified type names.
        /// </summary>
        private void showBS_Click(object sender, RoutedEventArgs e)
        {
            PluginManager.GetInstance().ShowPluginUI<SimHub.Plugins.DataPlugins.ShakeItV3.ShakeITBSV3Plugin>();
        }
        private void showWind_Click(object sender, RoutedEventArgs e)
        {
            PluginManager.GetInstance().ShowPluginUI<SimHub.Plugins.DataPlugins.ShakeItWind.ShakeItWindPlugin>();
        }

        private void showMotors_Click(object sender, RoutedEventArgs e)
        {
            PluginManager.GetInstance().ShowPluginUI<SimHub.Plugins.DataPlugins.ShakeItV3.ShakeITMotorsV3Plugin>();
        }
        public MotionPluginSettings MotionPluginSettings
        {
            get => (MotionPluginSettings)GetValue(MotionPluginSettingsProperty);
            set => SetValue(MotionPluginSettingsProperty, value);
        }
        public WidgetSettings WidgetSettings
        {
            get => (WidgetSettings)GetValue(WidgetSettingsProperty);
            set => SetValue(WidgetSettingsProperty, value);
        }

        private void showMotionPlugin_Click(object sender, RoutedEventArgs e)
        {
            // Opens the motion plugin's own UI through the plugin manager.
            PluginManager.GetInstance().ShowPluginUI<MotionPlugin>();
        }
    }
}
