/*
 * Conditional group that enables its content only while a game is running and the brake input is
 * above a threshold.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups
{
    [ContainerMetadata(80, "When brake pedal is pressed", "Enable content when brake pedal is pressed", "Conditional groups - Game status", false, true)]
    public class BrakeGroupContainer : ConditionnalGroupContainer
    {
        protected override bool IsActive(LedsGameData data)
        {
            // The test is strictly greater than 2, so a brake value of 0, 1 or 2 leaves the group
            // inactive.
            return data.GameRunning && data.Brake > 2;
        }
    }
}
