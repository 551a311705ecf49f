/*
 * Conditional group whose content is enabled only while a game runs and the car is in the pit
 * lane.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups {
    [ContainerMetadata(80, "When car is in pit lane", "Enable content when the car is in pit lane", "Conditional groups - Pits")]
    public class GameCarInPitLaneGroupContainer : ConditionnalGroupContainer {
        /// <summary>
        /// GameRunning is checked first, so a pit-lane value reported with no game running is
        /// ignored.
        /// </summary>
        protected override bool IsActive(LedsGameData data) {
            return data.GameRunning && data.IsInPitLane;
        }
    }
}
