using System;
using System.IO;
using System.Timers;
using GameReaderCommon;
using SimHub.Plugins;
using SimHub.Plugins.CustomGames;
using Xunit;

namespace SimHub.Tests.SimHubPlugins
{
    /// <summary>
    /// A custom game's controller manager, read by hand: its game loop (PollLoop) needs winmm.dll, which Mono lacks.
    /// </summary>
    public class HandPolledControllerGameManager : ControllerGameManager
    {
        /// <summary>
        /// Never raises Elapsed, so the game is read only when the test calls Read.
        /// </summary>
        private class NoLoop : IGameLoop
        {
            public event EventHandler<ElapsedEventArgs> Elapsed { add { } remove { } }
            public bool Enabled { get; set; }
            public int Interval => 16;
            public double GetLastFrameDuration() => 0;
        }

        public HandPolledControllerGameManager(CustomSupportedGameManagerSettings settings) : base(settings)
        {
        }

        protected override IGameLoop Createtimer() => new NoLoop();

        public bool Running => IsGameRunning();

        public InputsToTelemetryResult Read() => GetNewRawData();
    }

    public class ControllerGameManagerTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "ControllerGameManagerTests" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        [Fact]
        public void ControllerInputsBecomeTheTelemetryTheSettingsName()
        {
            var pluginManager = new PluginManager(root);
            pluginManager.AddProperty("Pedal", typeof(ControllerGameManagerTests), 0.0);
            var settings = new CustomSupportedGameManagerSettings();
            settings.InputsToTelemetrySettings.ThrottleProperty = "ControllerGameManagerTests.Pedal";
            // InputMax scales the raw input: 250 / 1000 gives 25% throttle.
            settings.InputsToTelemetrySettings.InputMax = 1000;
            settings.InputsToTelemetrySettings.GearUpInput = "ControllerGameManagerTests.ShiftUp";
            var game = new HandPolledControllerGameManager(settings) { ActivateTest = true };

            pluginManager.SetPropertyValue("Pedal", typeof(ControllerGameManagerTests), 250.0);
            // One complete press and release of the gear-up input gives one gear pulse, and first
            // gear.
            pluginManager.TriggerInputPress("ShiftUp", typeof(ControllerGameManagerTests));
            pluginManager.TriggerInputRelease("ShiftUp", typeof(ControllerGameManagerTests));
            var frame = game.Read();

            Assert.True(game.Running);
            Assert.Equal(25.0, frame.Throttle);
            Assert.Equal(1, frame.Gear);
            Assert.Equal(1, frame.GearPulses);
            // Rpm runs from 1000 over a 7000 span with the throttle: 25% gives 2750.
            Assert.Equal(1000 + 7000 * 0.25, frame.Rpms);
        }
    }
}
