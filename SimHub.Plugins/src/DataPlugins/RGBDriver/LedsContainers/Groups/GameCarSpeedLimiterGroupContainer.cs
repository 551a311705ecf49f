/*
 * Conditional group whose content is enabled only while a game runs and the pit speed limiter is
 * on.
 */
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Base;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Groups {
    [ContainerMetadata(80, "When car speed limiter is ON", "Enable content when car speed limiter is ON", "Conditional groups - Pits")]
    public class GameCarSpeedLimiterGroupContainer : ConditionnalGroupContainer {
        /// <summary>
        /// GameRunning is checked first, so a limiter value reported with no game running is
        /// ignored.
        /// </summary>
        protected override bool IsActive(LedsGameData data) {
            return data.GameRunning && data.PitLimiterOn;
        }
    }
}
