/*
 * Shows a static color effect while a game is running and its traction control active flag is set.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;
using System.Drawing;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status
{
    [ContainerMetadata(0, "TC Active", "Generates a static effect when the traction control is currently active", "Status leds", false, true)]
    public class TCActiveContainer : StaticColorContainerBase, ILed_LedCount, ILed_SingleColor
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // Uses TCActive rather than TCEnabled, so this follows traction control actually
            // intervening; TCOnContainer covers the enabled state.
            return data.GameRunning && data.TCActive;
        }

        public override void LoadDefaultSettings()
        {
            // Red by default, to set it apart from the blue default of TCOnContainer.
            Color = Color.Red;
        }
    }
}
