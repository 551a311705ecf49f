using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using GameReaderCommon;
using SimHub.Licensing;
using SimHub.Plugins;
using SimHub.Plugins.Motion;
using SimHub.Plugins.Motion.Core;
using SimHub.Plugins.Motion.Effects.Implementations;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using SimHub.Tests.WelraLix;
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
        private readonly List<PluginManager> started = new List<PluginManager>();

        public MotionPluginTests()
        {
            manager = Start(root, out plugin);
        }

        public void Dispose()
        {
            // Each motion plugin's worker thread (a foreground thread) is disposed, as the plugin's finalizing does on
            // exit, else the test host never exits; the finalizing itself closes the device's windows through WPF's
            // Application.Current (none under Mono).
            foreach (var m in started)
                ((IDisposable)typeof(MotionPlugin).GetField("motionWorker", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m.GetPlugin<MotionPlugin>()))?.Dispose();
            Directory.Delete(root, true);
        }

        /// <summary>
        /// A manager holding a game manager (as the program has one before the plugins start: the motion plugin
        /// asks it for high precision in Init) and the motion plugin enabled. The game manager is set without
        /// SetCurrentGame, whose activation opens the car database, which needs WPF's Application (not under Mono).
        /// </summary>
        private PluginManager Start(string root, out MotionPlugin motionPlugin)
        {
            var pluginManager = new PluginManager(root);
            started.Add(pluginManager);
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

        // Saves the motion settings: under Mono, Json.NET's reflection over them crashes the runtime (SIGSEGV in
        // RuntimeMethodInfo.get_IsGenericMethod on methods whose signatures name WPF types the stand-ins lack), and with
        // those types the wind adapter's DispatcherTimer reaches Mono's unimplemented Dispatcher.Hooks.
        [WpfFact]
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

        // Saves the motion settings: under Mono, Json.NET's reflection over them crashes the runtime (SIGSEGV in
        // RuntimeMethodInfo.get_IsGenericMethod on methods whose signatures name WPF types the stand-ins lack), and with
        // those types the wind adapter's DispatcherTimer reaches Mono's unimplemented Dispatcher.Hooks.
        [WpfFact]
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
