/*
 * Hosts a settings builder editor and keeps it fed with live data. On load it caches the current
 * SettingsBuilder and subscribes to the plugin manager's DataUpdated event, forwarding each update
 * to the builder's DataUpdate. On unload it unsubscribes again. A reset button restores the
 * builder's default settings.
 */
using GameReaderCommon;
using SimHub.Plugins.SettingsBuilderModule;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.UI
{
    public partial class DashboardRuntimeSettingsEditor : UserControl
    {
        public DashboardRuntimeSettingsEditor()
        {
            InitializeComponent();
            Loaded += DashboardRuntimeSettingsEditor_Loaded;
            Unloaded += DashboardRuntimeSettingsEditor_Unloaded;
            
        }

        private void DashboardRuntimeSettingsEditor_Unloaded(object sender, RoutedEventArgs e)
        {
            // The shared PluginManager.Instance holds this handler until it is removed; each later
            // load subscribes again, so the Loaded and Unloaded handlers must stay paired.
            PluginManager.Instance.DataUpdated -= PluginManager_DataUpdated;
        }

        private void DashboardRuntimeSettingsEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // The builder is captured once per load, so a SettingsBuilder assigned after loading
            // is not seen by the update handler until the control is loaded again.
            _settings = SettingsBuilder;
            PluginManager.Instance.DataUpdated += PluginManager_DataUpdated;
        }
        private SettingsBuilder _settings;
        /// <summary>
        /// Called on each plugin manager data update; it uses the builder cached at load rather
        /// than reading the dependency property each time.
        /// </summary>
        private void PluginManager_DataUpdated(ref GameData data, PluginManager manager)
        {
            _settings.DataUpdate();
        }

        public static readonly DependencyProperty ExternalSettingsValuesStoreSettingsProperty = DependencyProperty.Register(
        nameof(ExternalSettingsValuesStoreSettings), typeof(ExternalSettingsValuesStoreSettings), typeof(DashboardRuntimeSettingsEditor), new PropertyMetadata(null));
        public ExternalSettingsValuesStoreSettings ExternalSettingsValuesStoreSettings
        {
            get { return (ExternalSettingsValuesStoreSettings)GetValue(ExternalSettingsValuesStoreSettingsProperty); }
            set { SetValue(ExternalSettingsValuesStoreSettingsProperty, value); }
        }

        public static readonly DependencyProperty SettingsBuilderProperty = DependencyProperty.Register(
        nameof(SettingsBuilder), typeof(SettingsBuilder), typeof(DashboardRuntimeSettingsEditor), new PropertyMetadata(null));
        public SettingsBuilder SettingsBuilder
        {
            get { return (SettingsBuilder)GetValue(SettingsBuilderProperty); }
            set { SetValue(SettingsBuilderProperty, value); }
        }

        private void resetToDefaults_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the current SettingsBuilder property value, not on the copy cached at load.
            SettingsBuilder.RestoreDefaultSettings();
        }
    }
}
