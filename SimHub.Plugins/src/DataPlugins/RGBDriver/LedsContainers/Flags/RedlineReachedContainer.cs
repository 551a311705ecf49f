/*
 * Static-color status effect shown while a game runs and the RPM redline is reached, with yellow
 * blinking as the default.
 */
using System;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Flags {
    [ContainerMetadata(0, "Redline reached", "Generates a static effect when the redline is reached", "Status leds")]
    public class RedlineReachedContainer : StaticColorContainerBase {
        /// <summary>
        /// Both conditions must hold, so a redline flag reported with no game running lights
        /// nothing.
        /// </summary>
        protected override bool IsActiveBase(LedsGameData data) {
            return data.GameRunning && data.RPMRedlineReached;
        }

        public override void LoadDefaultSettings() {
            Color = System.Drawing.Color.Yellow;
            BlinkEnabled = true;
        }
    }
}
