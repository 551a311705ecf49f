/*
 * Drives LED modules through fake devices and checks what reaches them. A fake screen records each
 * colour array that BitmapDisplayLedsManager sends, and its LED count can change between calls. A
 * manager that is its own buttons driver records the last LedDeviceState. A module with extra
 * settings is saved and reloaded through LedModuleDevice. Each test builds its settings, calls
 * Display one or more times, and reads back what the fake captured.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using LanleLio.Interfaces;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.BitmapDisplay;
using SimHub.Plugins.OutputPlugins.GraphicalDash.LedModules;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using Xunit;

namespace SimHub.Tests.GraphicalDash
{
    /// <summary>
    /// LEDs of a screen device (BitmapDisplayLedsManager), as a LED module's settings hold the manager:
    /// each state becomes one colour per LED the screen reports, sent to the screen only when it changed.
    /// </summary>
    public class ScreenLedsManagerTests
    {
        /// <summary>
        /// Fake screen: Count is read on each GetHardwareLedCount, so a test can change it between
        /// frames, and each SetLeds call adds one entry to Frames.
        /// </summary>
        private class Screen : IExternalLedsControl
        {
            public int Count = 3;
            public List<Color[]> Frames = new List<Color[]>();
            public bool Connected() => true;
            public int GetHardwareLedCount() => Count;
            public void SetLeds(Color[] colors) => Frames.Add(colors);
        }

        [Fact]
        public void ColoursReachTheScreenOncePerChangeAndTheLedCountFollowsTheScreen()
        {
            var screen = new Screen();
            var settings = new LedModuleSettings<BitmapDisplayLedsManager>(new LedModuleOptions
            {
                DeviceName = "Screen LEDs",
                LedCount = 1,
                LedDriver = new BitmapDisplayLedsManager(screen),
            });
            // Passes only the LED colours; the other Display arguments are null and the last is
            // false.
            void Show(params Color[] leds) => settings.DeviceDriver.Display(() => leds, null, null, null, null, null, false);

            // The same colours are shown twice, and the second call must add no frame. Only two
            // colours are given for three screen LEDs, so the third is sent as black, and Ledcount
            // becomes 3 although the options asked for 1.
            Show(Color.Red, Color.Lime);
            Show(Color.Red, Color.Lime);
            Assert.Equal(3, settings.Ledcount);
            Assert.Single(screen.Frames);
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Lime.ToArgb(), Color.Black.ToArgb() }, screen.Frames[0].Select(c => c.ToArgb()));

            // The screen shrinks to 2 LEDs: the next frame has 2 entries (blue, then black
            // padding) and Ledcount follows it.
            screen.Count = 2;
            Show(Color.Blue);
            Assert.Equal(2, settings.Ledcount);
            Assert.Equal(new[] { Color.Blue.ToArgb(), Color.Black.ToArgb() }, screen.Frames[1].Select(c => c.ToArgb()));
        }
    
        [Fact]
        public void AManagerBuiltWithOnlyAMapperOpensNoDriverAndReportsNoError()
        {
            // Built from a mapper alone (here for 2 LEDs), Display runs with no device and must
            // raise no OnError.
            var manager = new BitmapDisplayLedsManager(new NeutralLedsMapper(2));
            var errors = 0;
            manager.OnError += (s, e) => errors++;
            manager.Display(() => new[] { Color.Red }, null, null, null, null, null, false);
            Assert.Equal(0, errors);
        }

        /// <summary>
        /// Manager that is its own driver: GetDriver hands back this, and SendLeds keeps the last
        /// state in Sent. A reconnect interval of 0 and IsConnected true keep it usable.
        /// </summary>
        public class Buttons : LedsGenericManager<ILedButtonsDriver>, ILedButtonsDriver
        {
            public LedDeviceState Sent;
            public override ILedButtonsDriver GetDriver() => this;
            public override double ReConnectIntervalSeconds => 0;
            bool ILedDriverBase.IsConnected => true;
            public bool SendLeds(LedDeviceState state, bool forceRefresh) { Sent = state; return true; }
            public void Clear() { }
            void System.IDisposable.Dispose() { }
        }

        [Fact]
        public void TheChosenButtonColourPresetReachesTheDevice()
        {
            var settings = new LedModuleSettings<Buttons>("Buttons", 0, 2, 0, new[] { Color.White, Color.White }, null);
            var device = (Buttons)settings.DeviceDriver;

            settings.Display(true);
            Assert.Equal(new[] { Color.White, Color.White }, device.Sent.ButtonsState);

            // Switching the active preset to the third available one changes what is sent: both
            // buttons go from the initial white to green.
            settings.ButtonsColorManager.ActivePreset = settings.ButtonsColorManager.AvailablePresets[2];
            settings.Display(true);
            Assert.Equal(new[] { Color.Green, Color.Green }, device.Sent.ButtonsState);
        }
    
        public class Extra { public int Modules { get; set; } = 2; }

        /// <summary>
        /// Module whose GetExtraSettings gives a fresh Extra with Modules = 2; the test reads
        /// ExtraSettings back as that type.
        /// </summary>
        private class ModuleWithExtra : LedModuleSettings<Buttons>
        {
            public ModuleWithExtra() : base("Extra", 0, 1, 0, new[] { Color.White }, null) { }
            public override object GetExtraSettings() => new Extra();
        }

        [Fact]
        public void TheModulesOwnSettingsAreSavedWithTheDeviceAndReadBack()
        {
            var saved = new ModuleWithExtra();
            ((Extra)saved.ExtraSettings).Modules = 3;
            // The device's settings JSON carries the module's extra settings, here Modules = 3.
            var json = new LedModuleDevice(saved).GetSettings(false, false);

            var loaded = new ModuleWithExtra();
            new LedModuleDevice(loaded).SetSettings(json, false);
            Assert.Equal(3, ((Extra)loaded.ExtraSettings).Modules);

            // Loading null settings brings back the defaults, so Modules returns to 2.
            new LedModuleDevice(loaded).SetSettings(null, false);
            Assert.Equal(2, ((Extra)loaded.ExtraSettings).Modules);
        }
    }
}
