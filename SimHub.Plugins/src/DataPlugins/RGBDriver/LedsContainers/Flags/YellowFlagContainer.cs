/*
 * Static-color status effect shown only while a game runs and the yellow flag is set, with yellow
 * blinking as the default.
 */
using System;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Flags {
    [ContainerMetadata(0, "Yellow flag ON", "Generates a static effect when the Yellow flag is ON", "Status leds")]
    public class YellowFlagContainer : StaticColorContainerBase {
        /// <summary>
        /// Both conditions must hold, so a yellow flag reported with no game running lights
        /// nothing.
        /// </summary>
        protected override bool IsActiveBase(LedsGameData data) {
            return data.GameRunning && data.YellowFlag;
        }

        public override void LoadDefaultSettings() {
            Color = System.Drawing.Color.Yellow;
            BlinkEnabled = true;
        }
    }
}
