/*
 * Settings panel for quick axis testing that binds to the plugin-wide motion settings rather than
 * to a single device or profile. It has two dependency properties: the settings object, null until
 * set, and a ShowToggles flag that starts false.
 */
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.Motion.UI
{
    /// <summary>
    /// Логика взаимодействия для QuickAxisTestSettings.xaml
    /// </summary>
    public partial class QuickAxisTestSettings : UserControl
    {
        public static readonly DependencyProperty MotionPluginSettingsProperty = DependencyProperty.Register(nameof(MotionPluginSettings), typeof(Simhub.Plugins.Motion.Settings.MotionPluginSettings), typeof(QuickAxisTestSettings), new PropertyMetadata(null));

        /// <summary>
        /// Because ShowToggles is a dependency property, the hosting markup can bind or style it,
        /// not only code.
        /// </summary>
        public static readonly DependencyProperty ShowTogglesProperty = DependencyProperty.Register(nameof(ShowToggles), typeof(bool), typeof(QuickAxisTestSettings), new PropertyMetadata(false));

        public QuickAxisTestSettings()
        {
            InitializeComponent();
        }

        public Simhub.Plugins.Motion.Settings.MotionPluginSettings MotionPluginSettings
        {
            get => (Simhub.Plugins.Motion.Settings.MotionPluginSettings)GetValue(MotionPluginSettingsProperty);
            set => SetValue(MotionPluginSettingsProperty, value);
        }

        public bool ShowToggles
        {
            get => (bool)GetValue(ShowTogglesProperty);
            set => SetValue(ShowTogglesProperty, value);
        }
    }
}
