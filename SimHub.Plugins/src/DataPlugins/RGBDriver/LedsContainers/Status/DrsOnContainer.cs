/*
 * Defines a status LED effect that is active only while a game is running and the game data
 * reports DRS as on. It is shown in one color.
 */
using System.Drawing;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBDriverCommon.Base;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status
{
    [ContainerMetadata(ContainerMetadata.ContainerGroup.Status,
        "DRS ON",
        "Generates a static effect when the DRS is ON",
        "Status leds", false, true)]
    public class DrsOnContainer : StaticColorContainerBase, ILed_LedCount,
        ILed_SingleColor
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // Both flags are required, so a DRS flag left set after the game stops cannot keep the
            // effect lit.
            return data.GameRunning && data.DRSEnabled;
        }

        public override void LoadDefaultSettings()
        {
            // Default color, the same blue as the ABS status effect.
            Color = Color.Blue;
        }
    }
}
