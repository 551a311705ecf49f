/*
 * Shows a static color effect while a game is running and the left turn indicator flag is set.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using System.Drawing;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status
{
    [ContainerMetadata(0, "Turn left indicator", "Generates a static effect when the left turn indicator is ON", "Status leds", false, true)]
    public class TurnIndicatorLeftContainer : StaticColorContainerBase, ILed_LedCount, ILed_SingleColor
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // Whether the LEDs blink with the indicator depends on how the game toggles this flag;
            // no blink is enabled by default here.
            return data.GameRunning && data.TurnIndicatorLeft;
        }

        public override void LoadDefaultSettings()
        {
            // Orange is the only default set here; other settings keep their base values.
            Color = Color.Orange;
        }
    }
}
