/*
 * Shows a static color effect while a game is running and traction control is enabled.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using System.Drawing;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status
{
    [ContainerMetadata(0, "TC ON", "Generates a static effect when the traction control is ON", "Status leds", false, true)]
    public class TCOnContainer : StaticColorContainerBase, ILed_LedCount, ILed_SingleColor
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // Uses TCEnabled rather than TCActive, so the LEDs stay lit as long as traction
            // control is switched on, not only while it intervenes.
            return data.GameRunning && data.TCEnabled;
        }

        public override void LoadDefaultSettings()
        {
            // Blue by default, to tell it apart from the red TC Active effect.
            Color = Color.Blue;
        }
    }
}
