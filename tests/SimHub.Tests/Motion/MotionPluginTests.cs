using System;
using System.IO;
using System.Linq;
using GameReaderCommon;
using SimHub.Licensing;
using SimHub.Plugins;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Effects.Implementations;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using Xunit;

namespace SimHub.Tests.Motion
{
    /// <summary>
    /// The motion plugin as PluginManager holds it: its default device and profile, the effects of that profile,
    /// its settings file in the common storage. No licence is made, so everything runs on the refusing side.
    /// </summary>
    public class MotionPluginTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "MotionPluginTests" + Guid.NewGuid().ToString("N"));
        private readonly PluginManager manager;
        private readonly MotionPlugin plugin;
        private double timeMs;

        public MotionPluginTests()
        {
            manager = Start(root, out plugin);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A manager holding a game manager (as the program has one before the plugins start: the motion plugin
        /// asks it for high precision in Init) and the motion plugin enabled. The game manager is set without
        /// SetCurrentGame, whose activation opens the car database, which needs WPF's Application (not under Mono).
        /// </summary>
        private static PluginManager Start(string root, out MotionPlugin motionPlugin)
        {
            var pluginManager = new PluginManager(root);
            typeof(PluginManager).GetProperty(nameof(PluginManager.GameManager)).SetValue(pluginManager, new global::LorvoTro.CodemastersF12020Manager());
            pluginManager.EnablePlugin(typeof(MotionPlugin));
            motionPlugin = pluginManager.GetPlugin<MotionPlugin>();
            return pluginManager;
        }

        private MotionDevice Device => plugin.MotionPluginSettings.CurrentDevice;

        private MotionInputData Frame(float surge, float sway = 0, float heave = 0)
        {
            timeMs += 10;
            return new MotionInputData
            {
                GameConnected = true,
                InCar = true,
                GroundSpeed = 100,
                AccelerationSurge = surge,
                AccelerationSway = sway,
                AccelerationHeave = heave,
                TimeData = new TimeData(10, timeMs)
            };
        }

        [Fact]
        public void TheEffectsProcessorMixesOnlyTheEnabledEffectsIntoTheAxes()
        {
            var device = Device;
            device.Geometry = new GenericGeometry2Dof2Linear();
            foreach (var effect in device.CurrentProfile.Effects)
            {
                effect.SettingsBase.IsEnabled = effect is SurgeEffect || effect is SwayEffect;
                effect.UpdateCurrentPlatform(device);
            }

            GroupedMotionState state = null;
            for (int i = 0; i < 200; i++)
            {
                var data = Frame(surge: 5, sway: 5, heave: 5);
                state = device.EffectsProcessor.Process(device, new MotionInputDataSnapshot(data, data.TimeData, data.TimeData, true));
            }

            Assert.NotEqual(0, state.PrimaryState.PitchDegrees);
            Assert.NotEqual(0, state.PrimaryState.RollDegrees);
            // The heave effect is disabled: the heave acceleration it would read moves nothing.
            Assert.Equal(0, state.PrimaryState.HeaveMm);
        }

        [Fact]
        public void ASavedMotionProfileIsReadBack()
        {
            var profile = Device.CurrentProfile;
            profile.Name = "Track day";
            profile.Effects.OfType<SurgeEffect>().Single().Settings.Gain = 42;
            plugin.SaveSettings();

            var again = Start(root, out var reread);
            var read = reread.MotionPluginSettings.CurrentDevice.Profiles.Single(p => p.Name == "Track day");

            Assert.Equal(42, read.Effects.OfType<SurgeEffect>().Single().Settings.Gain);
        }

        [Fact]
        public void WithoutMotionLicenceOrTrialTheWelcomeLayerComesBackAndNoTrialStarts()
        {
            plugin.MotionPluginSettings.WelcomeLayerDismissed = true;
            plugin.SaveSettings();

            var again = Start(root, out var restarted);
            var settings = restarted.MotionPluginSettings;
            again.OnDataUpdated(new GameData());

            Assert.False(settings.HasActiveMotionLicence);
            Assert.False(settings.WelcomeLayerDismissed);
            Assert.False(GlobalLicenseManager.MotionTrialActive());
        }
    }
}
