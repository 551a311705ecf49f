/*
 * Shows the static color effect of StaticColorContainerBase while a game is running and the pit
 * limiter is on.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using System.Drawing;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status
{
    [ContainerMetadata(0, "Speed limiter ON", "Generates a static effect when the speed limiter is ON", "Status leds", false, true)]
    public class SpeedLimiterContainer : StaticColorContainerBase, ILed_LedCount, ILed_SingleColor
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // Both flags must hold, so a limiter flag left set outside a running game does not
            // light the LEDs.
            return data.GameRunning && data.PitLimiterOn;
        }

        public override void LoadDefaultSettings()
        {
            // Red is the only default set here; the other settings keep their base values.
            Color = Color.Red;
        }
    }
}
