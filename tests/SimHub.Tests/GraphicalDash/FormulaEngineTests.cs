using System;
using System.IO;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// A data plugin publishing the game name it was last given and a speed, as a dashboard's formulas read them.
    /// </summary>
    public class TelemetryPlugin : IDataPlugin
    {
        public PluginManager PluginManager { get; set; }
        public string Game;
        public double Speed;

        public void Init(PluginManager pluginManager)
        {
            // The delegates read the fields when evaluated, so later changes to Game or Speed are
            // seen.
            this.AttachDelegate("Game", () => Game);
            this.AttachDelegate("Speed", () => Speed);
        }

        public void End(PluginManager pluginManager)
        {
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            // Game follows the GameData passed on each update.
            Game = data.GameName;
        }
    }

    public class FormulaEngineTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "FormulaEngineTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly NCalcEngineBase engine;

        public FormulaEngineTests()
        {
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(TelemetryPlugin));
            // Speed is set after the plugin is enabled, on the instance the manager holds.
            manager.GetPlugin<TelemetryPlugin>().Speed = 120;
            engine = new NCalcEngineBase { PluginManager = manager };
        }

        public void Dispose()
        {
            engine.Dispose();
            Directory.Delete(root, true);
        }

        [Fact]
        public void BindingFormulaComputesFromGameDataAndProperties()
        {
            // For AssettoCorsa this gives 120 / 2 = 60; for any other game it gives -1.
            ExpressionValue formula = "if([TelemetryPlugin.Game] = 'AssettoCorsa', [TelemetryPlugin.Speed] / 2, -1)";

            // The data goes through the manager to the plugin, which stores its GameName.
            manager.OnDataUpdated(new GameData { GameName = "AssettoCorsa" });
            Assert.Equal(60.0, engine.ParseValueOrDefault(formula, 0.0));

            manager.OnDataUpdated(new GameData { GameName = "RRRE" });
            Assert.Equal(-1.0, engine.ParseValueOrDefault(formula, 0.0));
        }

        [Fact]
        public void JavascriptFormulaReadsPropertiesThroughProp()
        {
            ExpressionValue formula = "js:return $prop('TelemetryPlugin.Speed') + ' km/h';";

            // In JavaScript, the number 120 joined with a string gives "120 km/h".
            Assert.Equal("120 km/h", engine.ParseValueOrDefault(formula, "none"));
        }

        [Fact]
        public void BrokenFormulaGivesTheDefaultAndIsMarkedInvalid()
        {
            ExpressionValue formula = "[TelemetryPlugin.Speed] * (";

            // The unclosed parenthesis makes the parse fail. ParseValueOrDefault returns the given
            // default 7.0 and flags the formula, while ParseValue throws FormatException.
            Assert.Equal(7.0, engine.ParseValueOrDefault(formula, 7.0));
            Assert.True(formula.Invalid);
            Assert.Throws<FormatException>(() => engine.ParseValue(formula));
        }
    }
}
