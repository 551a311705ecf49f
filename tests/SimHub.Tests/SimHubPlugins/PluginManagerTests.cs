using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using GameReaderCommon;
using SimHub.Plugins;
using Xunit;

namespace SimHub.Tests.SimHubPlugins
{
    /// <summary>
    /// A data plugin as the manager holds one: it publishes a property, an action and records each update.
    /// </summary>
    public class RecordingPlugin : IDataPlugin
    {
        public PluginManager PluginManager { get; set; }
        public readonly List<GameData> Updates = new List<GameData>();
        public double Speed;
        public int ActionRuns;

        public void Init(PluginManager pluginManager)
        {
            // The property is read through the delegate on each get, so it follows later changes
            // to Speed.
            this.AttachDelegate("Speed", () => Speed);
            pluginManager.AddAction("Count", GetType(), (manager, name) => ActionRuns++);
        }

        public void End(PluginManager pluginManager)
        {
        }

        public void DataUpdate(PluginManager pluginManager, ref GameData data)
        {
            Updates.Add(data);
        }
    }

    public class PluginManagerTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "PluginManagerTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly RecordingPlugin plugin;

        public PluginManagerTests()
        {
            manager = new PluginManager(root);
            manager.EnablePlugin(typeof(RecordingPlugin));
            plugin = manager.GetPlugin<RecordingPlugin>();
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        [Fact]
        public void AttachedPropertyFollowsItsDelegate()
        {
            plugin.Speed = 5;
            Assert.Equal(5.0, manager.GetPropertyValue("RecordingPlugin.Speed"));
            plugin.Speed = 7;
            // Property names are matched regardless of case.
            Assert.Equal(7.0, manager.GetPropertyValue("recordingplugin.speed"));

            manager.DetachDelegate("Speed", typeof(RecordingPlugin));
            // After detaching, the property is gone and reads as null.
            Assert.Null(manager.GetPropertyValue("RecordingPlugin.Speed"));
        }

        [Fact]
        public void MappedInputRunsItsActionOnlyForItsPressType()
        {
            manager.Settings.InputActionMapping.Add(new InputMapping { Trigger = "RecordingPlugin.Short", Target = "RecordingPlugin.Count" });
            manager.Settings.InputActionMapping.Add(new InputMapping { Trigger = "RecordingPlugin.Long", Target = "RecordingPlugin.Count", PressType = PressType.LongPress });

            manager.TriggerInputPress("Short", typeof(RecordingPlugin));
            manager.TriggerInputRelease("Short", typeof(RecordingPlugin));
            // A mapping with no press type given runs on a short press and release.
            Assert.Equal(1, plugin.ActionRuns);

            manager.TriggerInputPress("Long", typeof(RecordingPlugin));
            manager.TriggerInputRelease("Long", typeof(RecordingPlugin));
            // Released at once, the long-press mapping does not run.
            Assert.Equal(1, plugin.ActionRuns);

            manager.TriggerInputPress("Long", typeof(RecordingPlugin));
            // Held 600 ms, long enough here to count as a long press.
            Thread.Sleep(600);
            manager.TriggerInputRelease("Long", typeof(RecordingPlugin));
            Assert.Equal(2, plugin.ActionRuns);
        }

        [Fact]
        public void InputFilterConsumesTheInput()
        {
            manager.Settings.InputActionMapping.Add(new InputMapping { Trigger = "RecordingPlugin.Short", Target = "RecordingPlugin.Count" });
            var seen = new List<string>();
            // A filter returning true consumes the input, so no mapping runs. It still sees both
            // the Down and the Released stage.
            manager.InputFilter = (input, pressType) => { seen.Add(input + " " + pressType); return true; };

            manager.TriggerInputPress("Short", typeof(RecordingPlugin));
            manager.TriggerInputRelease("Short", typeof(RecordingPlugin));

            Assert.Equal(0, plugin.ActionRuns);
            Assert.Equal(new[] { "RecordingPlugin.Short Down", "RecordingPlugin.Short Released" }, seen);
        }

        [Fact]
        public void DataPluginGetsEachUpdate()
        {
            var updates = 0;
            PluginManager.DataUpdatedHandler listener = (ref GameData d, PluginManager m) => updates++;
            manager.DataUpdated += listener;
            var first = new GameData();
            var second = new GameData();

            manager.OnDataUpdated(first);
            manager.OnDataUpdated(second);

            Assert.Equal(new[] { first, second }, plugin.Updates);
            // LastData is the most recent frame, not the first one.
            Assert.Same(second, manager.LastData);
            Assert.Equal(2, updates);
        }

        [Fact]
        public void SavedSettingsAreReadBackFromTheCommonStorage()
        {
            manager.Settings.InputActionMapping.Add(new InputMapping { Trigger = "RecordingPlugin.Short", Target = "RecordingPlugin.Count" });
            manager.SaveSettings();

            // Manager settings are stored under the Common folder of the root.
            Assert.True(File.Exists(Path.Combine(root, "Common", "PluginManagerSettings.json")));
            var reloaded = new PluginManager(root);
            var mapping = Assert.Single(reloaded.Settings.InputActionMapping);
            Assert.Equal("RecordingPlugin.Count", mapping.Target);
        }

        [Fact]
        public void WithNoLicenceTheLicenceQuestionsAnswerNo()
        {
            // A fresh root holds no licence, so each licence check answers false.
            Assert.False(manager.IsSimHubLicenceValid);
            Assert.False(manager.IsSimHubMotionLicenceInstalled);
            Assert.False(manager.IsSimHubMotionLicenceValid);
        }
    }
}
