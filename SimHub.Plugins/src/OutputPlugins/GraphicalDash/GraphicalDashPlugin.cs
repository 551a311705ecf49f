using System;
using System.IO;
using System.Windows.Controls;
using GameReaderCommon;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Overlays;
using TaltaZa;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// The dashboards plugin: keeps the list of installed dashboards and their settings, relays the
    /// dashboard actions (screens, buttons) to the running dashboards and the plugin messages to them.
    /// </summary>
    [PluginName("Dashboards")]
    [PluginAuthor("SimHub")]
    [CertifiedPlugin]
    public class GraphicalDashPlugin : IPlugin, IDataPlugin, IWPFSettings
    {
        private const string SettingsFile = "GraphicalDash.json";

        /// <summary>
        /// The port of the dashboards' web server on this machine.
        /// </summary>
        public static int WebPort { get; set; } = 8888;

        public static int HttpsWebPort { get; set; } = 8889;

        public static GraphicalDashPlugin Instance { get; private set; }

        public static GraphicalDashPluginListModel GetSettings()
        {
            return Instance?.Settings;
        }

        public PluginManager PluginManager { get; set; }

        public GraphicalDashPluginListModel Settings { get; private set; }

        /// <summary>
        /// A dashboard action for every running dashboard.
        /// </summary>
        public event Action<DashActions> CommandReceived;

        /// <summary>
        /// A dashboard action for the dashboard with the given id.
        /// </summary>
        public event Action<DashActions, string> SpecificCommandReceived;

        public event EventHandler<PluginMessageEventArgs> MessageChanged;

        public void Init(PluginManager pluginManager)
        {
            // A null result from reading the file gives fresh default settings.
            Settings = pluginManager.GetCommonStoragePath(SettingsFile).FromJsonFile<GraphicalDashPluginListModel>() ?? new GraphicalDashPluginListModel();
            // Set before the refresh and the list update, so anything they reach through Instance
            // or GetSettings sees these settings.
            Instance = this;
            Settings.Refresh();
            Settings.RefreshOverlayLayouts();
            pluginManager.TriggerDashboardListUpdated();
            pluginManager.MessageChanged += PluginManager_MessageChanged;
            // The folder is watched only if it exists at start; changes are handled on the UI
            // thread, and nothing happens without an application.
            if (Directory.Exists(Settings.DashboardsFolder))
                new ChangeNotifier(Settings.DashboardsFolder).Changed += (s, e) => System.Windows.Application.Current?.Dispatcher.InvokeAsync(() => DashWindowController.CheckChanges(e.FullPath));

            // Every dashboard action except Unset becomes a named action that goes to all
            // dashboards.
            foreach (DashActions action in Enum.GetValues(typeof(DashActions)))
            {
                if (action == DashActions.Unset)
                    continue;
                // Each iteration has its own action variable, so each lambda sends its own action.
                pluginManager.AddAction(action.ToString(), GetType(), (p, s) => SendCommand(action));
            }
            pluginManager.AddAction("CycleNextDash", GetType(), (p, s) => DashWindowController.CycleNextDash());
            pluginManager.AddAction("CyclePreviousDash", GetType(), (p, s) => DashWindowController.CyclePreviousDash());
            if (Settings.AutoStartLayout != null)
                StartLayout(Settings.AutoStartLayout);
        }

        private static void StartLayout(OverlayLayout layout)
        {
            // Loaded later on the UI thread, not during Init.
            System.Windows.Application.Current.Dispatcher.InvokeAsync(() => OverlayLayoutHelper.LoadOverlayLayout(layout, false, true, true));
        }

        public Control GetWPFSettingsControl(PluginManager pluginManager)
        {
            return new GraphicalDashPluginList();
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
        }

        public void End(PluginManager pluginManager)
        {
            pluginManager.MessageChanged -= PluginManager_MessageChanged;
            Settings.ToJsonFile(pluginManager.GetCommonStoragePath(SettingsFile));
            // Cleared only if still this plugin, so a newer instance stays registered.
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Lists the installed dashboards again and tells the dashboard pickers.
        /// </summary>
        public void RefreshDashboards()
        {
            Settings.Refresh();
            PluginManager.TriggerDashboardListUpdated();
        }

        public void SendCommand(DashActions action, string dashboardId = null)
        {
            // Without an id, the dashboard windows and CommandReceived subscribers get the action;
            // with an id only SpecificCommandReceived is raised.
            if (dashboardId == null)
            {
                DashWindowController.TriggerAction(action);
                CommandReceived?.Invoke(action);
            }
            else
                SpecificCommandReceived?.Invoke(action, dashboardId);
        }

        private void PluginManager_MessageChanged(object sender, PluginMessageEventArgs e)
        {
            // The dashboard windows are told before this plugin's subscribers.
            DashWindowController.MessageChanged(e);
            MessageChanged?.Invoke(this, e);
        }
    }
}
