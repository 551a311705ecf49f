/*
 * Shows a static-color status effect while the game is running and ABS is on, with blue as the
 * default color.
 */
using System.Drawing;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Status
{
    [ContainerMetadata(0, "Abs ON", "Generates a static effect when the ABS is ON", "Status leds")]
    public class AbsOnContainer : StaticColorContainerBase
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // Both flags must be set, so with no game running the effect stays off even if
            // AbsEnabled is still true.
            return data.GameRunning && data.AbsEnabled;
        }

        public override void LoadDefaultSettings()
        {
            Color = Color.Blue;
        }
    }
}
