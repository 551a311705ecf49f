/*
 * Turns a static colour effect on only while a game is running and ABS is reported active.
 * LoadDefaultSettings makes red its default colour.
 */
using System.Drawing;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Status
{
    [ContainerMetadata(0, "Abs active",
        "Generates a static effect when the ABS is currently active",
        "Status leds", false, DeviceKind.Any)]
    public class AbsActiveContainer : StaticColorContainerBase
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // GameRunning is checked first, so the effect stays off when no game runs, whatever
            // AbsActive holds.
            return data.GameRunning && data.AbsActive;
        }

        public override void LoadDefaultSettings()
        {
            Color = Color.Red;
        }
    }
}
