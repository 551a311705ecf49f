using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GameReaderCommon;
using GameReaderCommon.Feedback;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using SimHub.Plugins.DataPlugins.ShakeItV3.Calibration;
using SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers;
using SimHub.Plugins.DataPlugins.ShakeItV3.Outputs;
using Xunit;

namespace SimHub.Tests.ShakeIt
{
    /// <summary>
    /// The effects as a profile runs them each frame: a container computes its effects from the game
    /// data, then the outputs collect them.
    /// </summary>
    public class ShakeItV3EffectsTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary root, so tests running side by side never
        /// share settings files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "ShakeItV3EffectsTests" + Guid.NewGuid().ToString("N"));

        public ShakeItV3EffectsTests()
        {
            // The manager has to exist before any container is built, because a group reads
            // PluginManager.Instance when children join.
            StartManager(root);
        }

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>
        /// The running manager, with a game manager, that the program has when containers join a group: the group
        /// gives its new children the game's feedback capabilities from PluginManager.Instance.
        /// </summary>
        internal static PluginManager StartManager(string root)
        {
            var manager = new PluginManager(root);
            // Without a game manager, the group would have no feedback capabilities to give its
            // new children.
            typeof(PluginManager).GetProperty(nameof(PluginManager.GameManager)).SetValue(manager, new global::LorvoTro.CodemastersF12020Manager());
            return manager;
        }

        /// <summary>
        /// A minimal concrete frame with no raw game object behind it.
        /// </summary>
        private class CarFrame : StatusDataBase
        {
            public CarFrame() : base(true, new GameUnitSettings())
            {
            }

            public override object GetRawDataObject() => null;
        }

        private static GameData Frame(double speedKmh)
        {
            var data = new GameData { OldData = new CarFrame(), NewData = new CarFrame() };
            typeof(GameData).GetProperty(nameof(GameData.GameRunning)).SetValue(data, true);
            // The status setters are internal, so the speed is set by reflection.
            typeof(StatusDataBase).GetProperty(nameof(StatusDataBase.SpeedKmh), BindingFlags.Public | BindingFlags.Instance).SetValue(data.NewData, speedKmh);
            return data;
        }

        private static SpeedContainer SpeedEffect()
        {
            // AutoMaxSpeed is off, so the range stays fixed at 0–200 km/h and the output is the
            // speed's share of it, as a percentage.
            var container = new SpeedContainer { IsEnabled = true, AutoMaxSpeed = false, LowSpeed = 0, HighSpeed = 200 };
            container.SetFeedbackCapabilities(new FeedbackCapabilities { Speed = true }, "TestGame");
            return container;
        }

        private static double Run(EffectsContainerBase container, GameData data, bool parentEnabled = true)
        {
            var calibrated = new CalibratedFeedbackData(data.NewData.FeedbackData, new CalibrationDataProvider("ShakeItTestGame"), new FeedbackCapabilities { Speed = true });
            container.ProcessEffects(data, calibrated, parentEnabled);
            var outputs = new List<EffectOutput>();
            container.CollectEffectOutputs(outputs);
            // -1 means nothing was collected, which is kept apart from a collected output of 0.
            return outputs.Count == 0 ? -1 : outputs[0].Effect.LastOutput;
        }

        [Fact]
        public void SpeedEffectOutputFollowsTheCarSpeed()
        {
            var container = SpeedEffect();

            // 50 km/h over the 0–200 range gives 25; 150 km/h gives 75.
            Assert.Equal(25, Run(container, Frame(50)), 6);
            Assert.Equal(75, Run(container, Frame(150)), 6);
            Assert.Equal(0, Run(container, Frame(0)), 6);
        }

        [Fact]
        public void DisabledContainerOrParentGivesNoOutput()
        {
            var container = SpeedEffect();
            // A disabled parent still lets the effect report an output, but that output is 0.
            Assert.Equal(0, Run(container, Frame(100), parentEnabled: false), 6);

            container.IsEnabled = false;
            Assert.Equal(0, Run(container, Frame(100)), 6);
        }

        [Fact]
        public void GroupScalesGainAndPassesMuteAndDisableToItsEffects()
        {
            var inner = new GroupContainer { IsEnabled = true, Gain = 50 };
            var outer = new GroupContainer { IsEnabled = true, Gain = 50 };
            var speed = SpeedEffect();
            speed.Gain = 80;
            inner.EffectsContainers.Add(speed);
            outer.EffectsContainers.Add(inner);

            // The gains multiply down the chain: 50% × 50% × 80 = 20.
            Assert.Equal(20, speed.GetEffectiveGain(), 6);
            Assert.True(speed.GetEffectiveIsEnabled());
            Assert.False(speed.GetEffectiveIsMuted());

            // Mute set two levels up, and disable set one level up, both reach the effect.
            outer.IsMuted = true;
            inner.IsEnabled = false;
            Assert.True(speed.GetEffectiveIsMuted());
            Assert.False(speed.GetEffectiveIsEnabled());
        }

        /// <summary>
        /// Saved effects holding a container type that this build lacks: the list is read with its other effects.
        /// A group's list is read here, the same way as a profile's (a profile needs WPF's dispatcher).
        /// </summary>
        [Fact]
        public void SavedEffectsWithAnUnknownEffectTypeLoadWithTheirOtherEffects()
        {
            var group = new GroupContainer { IsEnabled = true };
            group.EffectsContainers.Add(SpeedEffect());
            group.EffectsContainers.Add(SpeedEffect());
            var saved = JObject.FromObject(group);
            // Renames the first effect's type to one that no container type matches.
            saved["EffectsContainers"][0]["ContainerType"] = "EffectOfAnotherBuild";

            var read = (GroupContainer)JsonConvert.DeserializeObject<EffectsContainerBase>(saved.ToString());

            // The unknown entry is dropped and the second effect is read with its id unchanged.
            var speed = Assert.IsType<SpeedContainer>(Assert.Single(read.EffectsContainers));
            Assert.Equal(group.EffectsContainers[1].ContainerId, speed.ContainerId);
        }
    }
}
