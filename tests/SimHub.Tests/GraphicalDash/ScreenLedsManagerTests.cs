using System.Collections.Generic;
using System.Drawing;
using System.Linq;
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
            void Show(params Color[] leds) => settings.DeviceDriver.Display(() => leds, null, null, null, null, null, false);

            Show(Color.Red, Color.Lime);
            Show(Color.Red, Color.Lime);
            Assert.Equal(3, settings.Ledcount);
            Assert.Single(screen.Frames);
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Lime.ToArgb(), Color.Black.ToArgb() }, screen.Frames[0].Select(c => c.ToArgb()));

            screen.Count = 2;
            Show(Color.Blue);
            Assert.Equal(2, settings.Ledcount);
            Assert.Equal(new[] { Color.Blue.ToArgb(), Color.Black.ToArgb() }, screen.Frames[1].Select(c => c.ToArgb()));
        }
    }
}
