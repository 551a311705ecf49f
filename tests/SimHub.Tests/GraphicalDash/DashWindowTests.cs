using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using GameReaderCommon;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.MonitorDevice;
using SimHub.Tests.WelraLix;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// Dashboards running in their own windows: the dashboards plugin's actions reach them, and a monitor
    /// dashboard opens its window at coordinates it has not saved yet. WPF windows: runs where WPF is.
    /// </summary>
    public class DashWindowTests : IDisposable
    {
        /// <summary>
        /// Each test instance has its own root folder, deleted in Dispose.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "DashWindowTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;

        public DashWindowTests()
        {
            var folder = Path.Combine(root, "DashTemplates", "Test");
            Directory.CreateDirectory(folder);
            // Two screens, so NextScreen has somewhere to go: from Main to Second.
            File.WriteAllText(Path.Combine(folder, "Test.djson"), @"{ ""Screens"": [ { ""Name"": ""Main"" }, { ""Name"": ""Second"" } ] }");
            manager = new PluginManager(Path.Combine(root, "PluginsData"));
            manager.EnablePlugin(typeof(GraphicalDashPlugin));
            var plugin = manager.GetPlugin<GraphicalDashPlugin>();
            // The folder is set before RefreshDashboards, so the refresh finds Test.
            plugin.Settings.DashboardsFolder = Path.Combine(root, "DashTemplates");
            plugin.RefreshDashboards();
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [WpfFact]
        public void NextScreenActionOfThePluginMovesARunningDashboardsScreen()
        {
            // WPF windows need an STA thread.
            StaThread.Run(() =>
            {
                var model = EditorModel.LoadFromFile(Path.Combine(root, "DashTemplates", "Test", "Test.djson"), false, null);
                var controller = EditorModel.CreateDashboardWindow(model, new DashboardRunParameters());
                controller.Show();
                try
                {
                    manager.TriggerAction("GraphicalDashPlugin.NextScreen");
                    Assert.Equal("Second", model.Dashboard.SelectedScreen.Name);
                }
                finally
                {
                    ((Window)typeof(DashWindowController).GetProperty("Window", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(controller)).Close();
                }
            });
        }

        [WpfFact]
        public void MonitorDashboardAtCoordinatesNotYetSavedOpensItsWindow()
        {
            StaThread.Run(() =>
            {
                // The window needs an Application, and a second Application in the same domain
                // throws, so one is created only when none exists.
                if (Application.Current == null)
                    new Application();
                // The game is set by reflection, since no game reader runs here.
                typeof(PluginManager).GetProperty(nameof(PluginManager.GameDescription)).SetValue(manager, new SupportedGameManager { Code = "AssettoCorsa" });
                var device = new DashMonitorDevice();
                // Specific coordinates with nothing saved yet, which is the case this test covers.
                device.SetSettings(JToken.FromObject(new { TargetLocationMode = TargetLocationMode.SpecificCoordinates, SaveLastScreens = false, Dashboard = new { Dashboard = "Test" } }), false);
                var data = new GameData();
                try
                {
                    // Two updates: a single controller afterwards shows the window is opened once,
                    // not again on each update.
                    device.DataUpdate(manager, ref data);
                    device.DataUpdate(manager, ref data);
                    Assert.Single(DashWindowController.GetAllControllers());
                }
                finally
                {
                    // Closes every dashboard window, so later tests start with none.
                    DashWindowController.CloseAllDashboards();
                }
            });
        }
    }
}
