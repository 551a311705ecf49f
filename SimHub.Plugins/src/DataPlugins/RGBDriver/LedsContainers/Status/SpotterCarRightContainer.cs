/*
 * Reuses the left spotter container, including its interfaces and static color behavior, and
 * changes only the condition to a car on the right.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;
using System.Drawing;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Status
{
    [ContainerMetadata(0, "Spotter car right", "Generates a static effect when the a car is at your right", "Status leds", false, true)]
    public class SpotterCarRightContainer : SpotterCarLeftContainer
    {
        protected override bool IsActiveBase(LedsGameData data)
        {
            return data.GameRunning && data.SpotterCarRight;
        }

        public override void LoadDefaultSettings()
        {
            // Sets the same red, dual-timing blink defaults as the left container, so both sides
            // look alike until they are edited.
            Color = Color.Red;
            BlinkEnabled = true;
            DualBlinkTimingEnabled = true;
            OnDelay = 200;
            OffDelay = 100;
        }
    }
}
