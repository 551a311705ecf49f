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
using SimHub.Plugins.Motion.Contracts;
using SimHub.Plugins.Motion.Effects.Implementations;
using SimHub.Plugins.Motion.Geometry.Composites;
using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using SimHub.Tests.WelraLix;
using TaltaZa;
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

        /// <summary>
        /// A profile saved as the profiles manager exports it (the profile alone to its file, which Mono's Json.NET
        /// writes) and imported into a new start's device as the manager imports it (read from the file, added to the
        /// device, made current): the plugin's smoothing property gives the saved profile's global smoothing. Its
        /// effects are not compared: they are read back as the types PluginFinder's scan of the program's DLLs finds,
        /// and under Mono that scan stops on the motion DLL's screens (types naming WPF controls the stand-ins lack).
        /// </summary>
        [Fact]
        public void ASavedMotionProfileIsReadBack()
        {
            var profile = Device.CurrentProfile;
            profile.Name = "Track day";
            profile.ProfileSettings.GlobalSmoothing = 37;
            var file = Path.Combine(root, "Track day" + Device.FileExtension);
            profile.ToJsonFile(file);

            var other = Start(Path.Combine(root, "other"), out var otherPlugin);
            var device = otherPlugin.MotionPluginSettings.CurrentDevice;
            device.AddProfile(file.FromJsonFile<MotionEffectsProfile>());
            device.CurrentProfile = device.AvailableProfiles.Single(p => p.Name == "Track day");

            Assert.Equal(37d, other.GetPropertyValue("MotionPlugin.Global.GlobalMotionSmoothing"));
        }

        /// <summary>
        /// A profile saved as the profiles manager exports it keeps the gain set for the secondary platform: read
        /// back, the profile gives that gain, not the default.
        /// </summary>
        [Fact]
        public void ASavedMotionProfileKeepsItsSecondaryGain()
        {
            var profile = Device.CurrentProfile;
            profile.ProfileSettings.GetGain(MotionCategory.MotionPrimaryPlatform, MotionTarget.Secondary).Gain = 40;
            var file = Path.Combine(root, "Secondary" + Device.FileExtension);
            profile.ToJsonFile(file);

            var read = file.FromJsonFile<MotionEffectsProfile>();

            Assert.Equal(40, read.ProfileSettings.GetGain(MotionCategory.MotionPrimaryPlatform, MotionTarget.Secondary).Gain);
        }

        /// <summary>
        /// The revisions dialog compares a revision of the current profile with a saved one: the saved value is the
        /// old one and the current value the new one.
        /// </summary>
        [Fact]
        public void ARevisionComparisonShowsTheSavedValueAsOld()
        {
            // Built directly: under Mono the JSON copies of the effects that ToProfileRevision makes come back null.
            var saved = new ProfileRevision { ProfileSettings = new ProfileSettings { GlobalSmoothing = 10 }, Effects = new List<IMotionEffect>() };
            var current = new ProfileRevision { ProfileSettings = new ProfileSettings { GlobalSmoothing = 37 }, Effects = new List<IMotionEffect>() };

            var change = current.Compare(Device, saved).Single(i => i.Changed);

            Assert.Equal(("10", "37"), (change.OldValue, change.NewValue));
        }

        /// <summary>
        /// A stored motion settings file in which the welcome layer was dismissed (written here: saving the whole
        /// settings crashes Mono, whose Json.NET reflection stops on methods naming WPF types the stand-ins lack)
        /// is read by a new start with no motion licence.
        /// </summary>
        [Fact]
        public void WithoutMotionLicenceOrTrialTheWelcomeLayerComesBackAndNoTrialStarts()
        {
            File.WriteAllText(manager.GetCommonStoragePath("MotionPlugin.GeneralSettingsV2.json"), "{\"WelcomeLayerDismissed\":true}");

            var again = Start(root, out var restarted);
            var settings = restarted.MotionPluginSettings;
            again.OnDataUpdated(new GameData());

            Assert.False(settings.HasActiveMotionLicence);
            Assert.False(settings.WelcomeLayerDismissed);
            Assert.False(GlobalLicenseManager.MotionTrialActive());
        }
    }
}
