/*
 * Shows a static-color status alert when the game data raises its low-fuel flag during a running
 * game, with red as the default color.
 */
using System.Drawing;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Status
{
    [ContainerMetadata(0, "Low fuel (estimated remaining laps)", "Generates a static effect when remaining laps are low", "Status leds")]
    public class LowFuelRemainingLapsAlertContainer : StaticColorContainerBase
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // The remaining-laps estimate is not computed here; the effect only follows the
            // LowFuelAlert flag already set in LedsGameData.
            return data.GameRunning && data.LowFuelAlert;
        }

        public override void LoadDefaultSettings()
        {
            Color = Color.Red;
        }
    }
}
