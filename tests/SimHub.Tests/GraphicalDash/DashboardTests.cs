using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.GraphicalDash;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.Gauges;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.TimespanText.Imp;
using SimHub.Plugins.OutputPlugins.GraphicalDash.DashPlaylist;
using SimHub.Plugins.OutputPlugins.GraphicalDash.Models;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// Dashboards as the dashboards plugin holds them: files read into Dashboard/Screen/Layer/items,
    /// bindings computed on a data update, and the playlist picking a dashboard.
    /// </summary>
    public class DashboardTests : IDisposable
    {
        /// <summary>
        /// Speed doubles TelemetryPlugin.Speed; Game sits inside a Layer to check parent and owner
        /// links; the second screen is empty. "$Type" names each item's class.
        /// </summary>
        private const string DashboardJson = @"{
  ""BaseWidth"": 480, ""BaseHeight"": 320,
  ""Metadata"": { ""IsOverlay"": false },
  ""Screens"": [
    { ""Name"": ""Main"", ""ScreenId"": ""8f0c1c6e-4f39-4a43-9d2e-1b6a8a3c0a11"",
      ""Childrens"": [
        { ""$Type"": ""SimHub.Plugins.OutputPlugins.GraphicalDash.Models.TextItem"", ""Name"": ""Speed"", ""Text"": ""0"",
          ""Bindings"": { ""Text"": { ""Mode"": ""Formula"", ""Formula"": { ""Expression"": ""[TelemetryPlugin.Speed] * 2"" } } } },
        { ""$Type"": ""SimHub.Plugins.OutputPlugins.GraphicalDash.Models.Layer"", ""Name"": ""Overlay"",
          ""Childrens"": [
            { ""$Type"": ""SimHub.Plugins.OutputPlugins.GraphicalDash.Models.TextItem"", ""Name"": ""Game"",
              ""Bindings"": { ""Text"": { ""Mode"": ""Formula"", ""Formula"": { ""Expression"": ""[TelemetryPlugin.Game]"" } } } }
          ] }
      ] },
    { ""Name"": ""Second"" }
  ]
}";

        private readonly string root = Path.Combine(Path.GetTempPath(), "DashboardTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;

        public DashboardTests()
        {
            Directory.CreateDirectory(root);
            manager = new PluginManager(Path.Combine(root, "PluginsData"));
            manager.EnablePlugin(typeof(TelemetryPlugin));
            // 61 doubled by the Speed formula gives "122" in the tests below.
            manager.GetPlugin<TelemetryPlugin>().Speed = 61;
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Writes DashTemplates/&lt;code&gt;/&lt;code&gt;.djson, the layout RefreshDashboards finds
        /// in the playlist tests.
        /// </summary>
        private string WriteDashboard(string code, string json = DashboardJson)
        {
            var folder = Path.Combine(root, "DashTemplates", code);
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, code + ".djson");
            File.WriteAllText(file, json);
            return file;
        }

        [Fact]
        public void DashboardFileLoadsWithItsScreensAndItems()
        {
            var model = EditorModel.LoadFromFile(WriteDashboard("Test"));

            var dashboard = model.Dashboard;
            Assert.Equal(new[] { "Main", "Second" }, dashboard.Screens.Select(s => s.Name));
            Assert.Equal(480, dashboard.BaseWidth);
            var main = dashboard.SelectedScreen;
            // Depth-first order: the screen itself, Speed, the Layer, then the Layer's child Game.
            Assert.Equal(new[] { "Main", "Speed", "Overlay", "Game" }, main.GetAllChildItemsAndSelf().Select(i => i.Name));
            var game = main.GetAllChildItemsAndSelf().OfType<TextItem>().Single(i => i.Name == "Game");
            // Owner and Screen are set even through the nested Layer.
            Assert.IsType<Layer>(game.ParentItem);
            Assert.Same(dashboard, game.Owner);
            Assert.Same(main, game.Screen);
        }

        [Fact]
        public void ItemBindingsComputeFromGameDataAndPropertiesOnEachUpdate()
        {
            var dashboard = EditorModel.LoadFromFile(WriteDashboard("Test")).Dashboard;
            // The formulas read [TelemetryPlugin.*] from this manager.
            dashboard.FormulaEngine.PluginManager = manager;
            var items = dashboard.SelectedScreen.GetAllChildItemsAndSelf().OfType<TextItem>().ToDictionary(i => i.Name);

            var data = new GameData { GameName = "AssettoCorsa" };
            // The manager gets the data before the dashboard computes from it.
            manager.OnDataUpdated(data);
            dashboard.UpdateData(data);

            // 61 * 2 = 122, as text.
            Assert.Equal("122", items["Speed"].Text);
            Assert.Equal("AssettoCorsa", items["Game"].Text);

            // The binding is recomputed on every UpdateData: 10 * 2 = 20.
            manager.GetPlugin<TelemetryPlugin>().Speed = 10;
            dashboard.UpdateData(data);
            Assert.Equal("20", items["Speed"].Text);
        }

        [Fact]
        public void RunningDashboardComputesOnThePluginManagersDataUpdatesUntilStopped()
        {
            var model = EditorModel.LoadFromFile(WriteDashboard("Test"));
            var speed = model.Dashboard.SelectedScreen.GetAllChildItemsAndSelf().OfType<TextItem>().Single(i => i.Name == "Speed");

            // After Start, the manager's data updates drive the dashboard.
            model.Start();
            manager.OnDataUpdated(new GameData());
            Assert.Equal("122", speed.Text);

            // After Stop they no longer do, so Speed stays "122" although the source is now 10.
            model.Stop();
            manager.GetPlugin<TelemetryPlugin>().Speed = 10;
            manager.OnDataUpdated(new GameData());
            Assert.Equal("122", speed.Text);
        }

        [Fact]
        public void SavedDashboardReadsBackWithItsBindings()
        {
            var model = EditorModel.LoadFromFile(WriteDashboard("Test"));
            // Saves to a new file, so the reload below reads only what Save wrote.
            model.FileName = Path.Combine(root, "copy.djson");
            model.Save();

            var copy = EditorModel.LoadFromFile(model.FileName).Dashboard;
            var speed = copy.SelectedScreen.GetAllChildItemsAndSelf().OfType<TextItem>().Single(i => i.Name == "Speed");
            Assert.Equal("[TelemetryPlugin.Speed] * 2", speed.GetBinding("Text").Formula.Expression);
            // The Layer keeps its type through "$Type" at index 1.
            Assert.IsType<Layer>(copy.SelectedScreen.Childrens[1]);
        }

        [Fact]
        public void TheMainWindowFindsTheDashboardsPluginAmongTheScreens()
        {
            manager.EnablePlugin(typeof(GraphicalDashPlugin));

            // What the main window lists in its left menu (MainWindow: GetPlugins<IWPFSettings>).
            Assert.Contains(manager.GetPlugins<IWPFSettings>(), p => p is GraphicalDashPlugin);
        }

        [Fact]
        public void PlaylistSwitchesToTheCarDashboardThenBackToTheDefaultForOtherCars()
        {
            WriteDashboard("Alpha");
            WriteDashboard("Beta");
            manager.EnablePlugin(typeof(GraphicalDashPlugin));
            var plugin = manager.GetPlugin<GraphicalDashPlugin>();
            plugin.Settings.DashboardsFolder = Path.Combine(root, "DashTemplates");
            plugin.RefreshDashboards();
            var alpha = plugin.Settings.Items.Single(i => i.Code == "Alpha");
            var beta = plugin.Settings.Items.Single(i => i.Code == "Beta");

            // The game being played, as the game's manager sets it (no reader runs here).
            typeof(PluginManager).GetProperty(nameof(PluginManager.GameDescription)).SetValue(manager, new SupportedGameManager { Code = "AssettoCorsa" });
            var settings = new DashPlaylistSettings();
            // The playlist takes the game name set just above, so GameDescription must be set
            // first.
            var playlistManager = new DashPlaylistManager(settings, manager.GameName);
            var gamePlaylist = settings.CurrentGamePlaylist;
            gamePlaylist.DefaultMainDash.Enabled = true;
            gamePlaylist.DefaultMainDash.Selection.DashboardEx = alpha;
            var carDash = new CarDash();
            // The car dash matches by CarId "car1" only.
            carDash.Cars.Add(new CarSelection(new global::GameReaderCommon.GameSettings.Car.CarSettings { CarId = "car1" }));
            carDash.Items.Add(new PlaylistItem { DashboardEx = beta });
            gamePlaylist.CarDashes.Add(carDash);

            var shown = new List<string>();
            playlistManager.DashItemChanged += (s, e) => shown.Add(e.Code);

            var data = Running("car1");
            playlistManager.UpdateState(ref data);
            // car1 matches, so Beta is shown and the car dash is active.
            Assert.Equal("Beta", shown.Last());
            Assert.True(carDash.IsActive);

            data = Running("car2");
            playlistManager.UpdateState(ref data);
            // car2 matches no car dash, so the default Alpha comes back and the global playlist is
            // active.
            Assert.Equal("Alpha", shown.Last());
            Assert.False(carDash.IsActive);
            Assert.True(settings.IsGlobalPlaylistActive);

            // Cycling outside a car playlist goes through all (non-overlay) dashboards.
            Assert.Equal(beta, playlistManager.GetNextDash(alpha));
            // With two dashboards the cycle wraps in both directions.
            Assert.Equal(alpha, playlistManager.GetNextDash(beta));
        }

        [Fact]
        public void DesktopRunComputesTheDashboardsVariablesAndGoesBackToEachGameModesScreen()
        {
            var model = EditorModel.LoadFromFile(WriteDashboard("Test"));
            var variable = new DashboardFormulaVariable { VariableName = "double", ValueExpression = "[TelemetryPlugin.Speed] * 2", EvaluateBeforeScreenRoles = true };
            model.Dashboard.Variables.DashboardVariables.Add(variable);
            model.Start();
            try
            {
                manager.OnDataUpdated(new GameData());
                // 61 * 2 = 122.
                Assert.Equal(122.0, Convert.ToDouble(variable.CurrentValue));

                manager.OnDataUpdated(Running("car1"));
                // NextScreen while the game runs moves to Second.
                model.Instance_CommandReceived(DashActions.NextScreen);
                manager.OnDataUpdated(new GameData());
                // Idle data shows Main again: each game mode keeps its own screen.
                Assert.Equal("Main", model.Dashboard.SelectedScreen.Name);
                manager.OnDataUpdated(Running("car1"));
                // Running again brings back the Second screen chosen in that mode.
                Assert.Equal("Second", model.Dashboard.SelectedScreen.Name);
            }
            finally
            {
                model.Stop();
            }
        }

        [Fact]
        public void TextItemsBehaviourIsSavedWithItAndSetsItsTextOnEachUpdate()
        {
            var model = EditorModel.LoadFromFile(WriteDashboard("Test"));
            model.Dashboard.SelectedScreen.GetAllChildItemsAndSelf().OfType<TextItem>().Single(i => i.Name == "Speed").Behavior = new LastLapTime();
            model.Save();

            var copy = EditorModel.LoadFromFile(model.FileName).Dashboard;
            var speed = copy.SelectedScreen.GetAllChildItemsAndSelf().OfType<TextItem>().Single(i => i.Name == "Speed");
            Assert.IsType<LastLapTime>(speed.Behavior);
            var data = Running("car1");
            // 92.4567 s shows as "1:32.45": the third decimal is cut, not rounded (rounding would
            // give 32.46).
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.LastLapTime)).SetValue(data.NewData, TimeSpan.FromSeconds(92.4567));
            copy.UpdateData(data);
            Assert.Equal("1:32.45", speed.Text);
        }

        [Fact]
        public void ArcGaugesRpmBehaviourIsSavedWithItAndShowsTheDisplayedRpmPercentOnEachUpdate()
        {
            var model = EditorModel.LoadFromFile(WriteDashboard("Test"));
            // The sweep 1000–8000 and the value 4000 must be replaced on update.
            model.Dashboard.SelectedScreen.Childrens.Add(new ArcGaugeItem { Name = "Revs", SweepMinValue = 1000, SweepMaxValue = 8000, Value = 4000, Behavior = new RPM() });
            model.Save();

            var copy = EditorModel.LoadFromFile(model.FileName).Dashboard;
            var gauge = copy.SelectedScreen.GetAllChildItemsAndSelf().OfType<ArcGaugeItem>().Single();
            Assert.IsType<RPM>(gauge.Behavior);
            var data = Running("car1");
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.CarSettings_CurrentDisplayedRPMPercent)).SetValue(data.NewData, 73.5);
            copy.UpdateData(data);
            // The behaviour sets the sweep to 0–100 and the value to the 73.5 percent.
            Assert.Equal((0d, 100d, 73.5), (gauge.SweepMinValue, gauge.SweepMaxValue, gauge.Value));
        }

        [Fact]
        public void CategoryPlaylistCyclesOnlyTheDashboardsOfItsCategory()
        {
            WriteDashboard("Alpha");
            WriteDashboard("Beta");
            WriteDashboard("Gamma");
            manager.EnablePlugin(typeof(GraphicalDashPlugin));
            var plugin = manager.GetPlugin<GraphicalDashPlugin>();
            plugin.Settings.DashboardsFolder = Path.Combine(root, "DashTemplates");
            plugin.RefreshDashboards();
            plugin.Settings.GetParameters("Alpha").Category = "GT";
            plugin.Settings.GetParameters("Beta").Category = "F1";
            // Gamma's "gt" counts as "GT", so the category match ignores case; Beta's "F1" is left
            // out.
            plugin.Settings.GetParameters("Gamma").Category = "gt";
            var alpha = plugin.Settings.Items.Single(i => i.Code == "Alpha");
            var gamma = plugin.Settings.Items.Single(i => i.Code == "Gamma");

            var settings = new DashPlaylistSettings();
            settings.DefaultPlaylist.PlayListMode = PlayListMode.DashboardsCategory;
            settings.DefaultPlaylist.PlaylistCategory = "GT";
            // The game name is passed directly, with no GameDescription set.
            var playlistManager = new DashPlaylistManager(settings, "AssettoCorsa");

            Assert.Equal(gamma, playlistManager.GetNextDash(alpha));
            Assert.Equal(alpha, playlistManager.GetNextDash(gamma));
            // Going back from Alpha also lands on Gamma, the only other dashboard in the category.
            Assert.Equal(gamma, playlistManager.GetPreviousDash(alpha));
        }

        [Fact]
        public void RememberedScreenIsTheReloadedDashboardsScreen()
        {
            var file = WriteDashboard("Test");
            var store = new DashboardScreenStateStore();
            var first = EditorModel.LoadFromFile(file).Dashboard;
            var state = store.GetState("Test", first);
            // The state holds a Screen object from the first load.
            state.LastSelectedScreen.Screen = first.Screens[0];

            var reloaded = EditorModel.LoadFromFile(file).Dashboard;
            state = store.GetState("Test", reloaded);

            // After a reload the state points at the reloaded dashboard's own Screen, not the old
            // object.
            Assert.Same(reloaded.Screens[0], state.LastSelectedScreen.Screen);
        }

        [Fact]
        public void ShiftLightIsLitWhenThePitLimiterStartsBlinking()
        {
            var light = new ShiftLightItem();
            var data = Running("car1");
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.PitLimiterOn)).SetValue(data.NewData, 1);
            // A fixed packet time puts the blink at a known point, where the light is expected to
            // be lit.
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.PacketTime)).SetValue(data.NewData, new DateTime(2026, 1, 1));

            light.UpdateData(data, null);

            Assert.True(light.Value);
        }

        [Fact]
        public void AnimatedGifWithNoFileChosenHasNoPath()
        {
            var model = EditorModel.LoadFromFile(WriteDashboard("Test"));
            var gif = new AnimatedGifItem();
            model.Dashboard.SelectedScreen.Childrens.Add(gif);
            // Init links the new item to its owner and editor, which GifsFolder needs.
            model.Dashboard.SelectedScreen.Init(model, model.Dashboard, false);

            Assert.NotNull(gif.Owner.Editor.GifsFolder);
            // With no file chosen, both paths stay null rather than pointing at the folder.
            Assert.Null(gif.GifPath);
            Assert.Null(gif.GifFullPath);
        }

        /// <summary>
        /// Builds running-game data for carId; the status setters are reached by reflection and
        /// GameRunning is set to true.
        /// </summary>
        private static GameData Running(string carId)
        {
            var status = new StatusData<object>(new GameUnitSettings());
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.CarId)).SetValue(status, carId);
            var data = new GameData { NewData = status };
            typeof(GameData).GetProperty(nameof(GameData.GameRunning)).SetValue(data, true);
            return data;
        }
    }
}
