/*
 * Shows a static-color status effect when DRS can be used but is not yet open during a running
 * game, with blue as the default color.
 */
using System.Drawing;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Status
{
    [ContainerMetadata(0, "DRS Available", "Generates a static effect when the DRS is available", "Status leds")]
    public class DrsAvailableContainer : StaticColorContainerBase
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // The !DRSEnabled check turns this off once DRS opens, so its condition never overlaps
            // the DRS ON effect's condition.
            return data.GameRunning && data.DRSAvailable && !data.DRSEnabled;
        }

        public override void LoadDefaultSettings()
        {
            Color = Color.Blue;
        }
    }
}
