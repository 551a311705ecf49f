/*
 * Conditional group whose content is enabled exactly when no game is running, the inverse of the
 * game-running group.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups {
    [ContainerMetadata(80, "When game is not running", "Enable content if the game is not running", "Conditional groups - Game status")]
    public class GameNotRunningGroupContainer : ConditionnalGroupContainer {
        /// <summary>
        /// No other field is read, so this is true whenever GameRunning is false.
        /// </summary>
        protected override bool IsActive(LedsGameData data) {
            return !data.GameRunning;
        }
    }
}
