/*
 * Shows a static color effect while a game is running and the spotter reports a car on the left.
 * By default it is set up as a red blink with separate on and off timings.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using System.Drawing;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status
{
    [ContainerMetadata(0, "Spotter car left", "Generates a static effect when the a car is at your left", "Status leds", false, true)]
    public class SpotterCarLeftContainer : StaticColorContainerBase, ILed_LedCount, ILed_SingleColor
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            return data.GameRunning && data.SpotterCarLeft;
        }

        public override void LoadDefaultSettings()
        {
            Color = Color.Red;
            // Dual timing lets the on time (200) differ from the off time (100), so with these
            // values each blink stays lit twice as long as it stays dark.
            BlinkEnabled = true;
            DualBlinkTimingEnabled = true;
            OnDelay = 200;
            OffDelay = 100;
        }
    }
}
