/*
 * Conditional group whose content is enabled exactly when a game is running, the inverse of the
 * game-not-running group.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups {
    [ContainerMetadata(80, "When game is running", "Enable content if the game is running", "Conditional groups - Game status")]
    public class GameRunningGroupContainer : ConditionnalGroupContainer {
        /// <summary>
        /// GameRunning alone decides, with no other game data checked.
        /// </summary>
        protected override bool IsActive(LedsGameData data) {
            return data.GameRunning;
        }
    }
}
