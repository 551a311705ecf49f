/*
 * Turns a static colour effect on only while a game is running and the brake value is above a
 * fixed threshold. LoadDefaultSettings makes red its default colour.
 */
using System.Drawing;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.LedsContainers;
using SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Attributes;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.MatrixContainers.Status
{
    [ContainerMetadata(0, "Brake active",
        "Generates a static effect when the brake is currently pressed",
        "Status leds", false, DeviceKind.Any)]
    public class BrakeActiveContainer : StaticColorContainerBase
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            // The comparison is strict, so a Brake of exactly 2.0 stays off while 2.5 turns the
            // effect on.
            return data.GameRunning && data.Brake > 2.0;
        }

        public override void LoadDefaultSettings()
        {
            Color = Color.Red;
        }
    }
}
