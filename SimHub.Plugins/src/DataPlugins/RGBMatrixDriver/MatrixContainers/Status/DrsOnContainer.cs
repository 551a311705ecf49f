/*
 * Shows a static-color status effect while DRS is open during a running game, with blue as the
 * default color.
 */
using System.Drawing;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Status
{
    [ContainerMetadata(0, "DRS ON", "Generates a static effect when the DRS is ON", "Status leds")]
    public class DrsOnContainer : StaticColorContainerBase
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // This ignores DRSAvailable and depends only on DRSEnabled, so it never matches at the
            // same time as the DRS Available effect.
            return data.GameRunning && data.DRSEnabled;
        }

        public override void LoadDefaultSettings()
        {
            Color = Color.Blue;
        }
    }
}
