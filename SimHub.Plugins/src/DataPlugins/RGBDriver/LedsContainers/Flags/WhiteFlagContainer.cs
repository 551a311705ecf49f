/*
 * Static-color status effect shown only while a game runs and the white flag is set, with white
 * blinking as the default.
 */
using System;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Flags {
    [ContainerMetadata(0, "White flag ON", "Generates a static effect when the White flag is ON", "Status leds")]
    public class WhiteFlagContainer : StaticColorContainerBase {
        /// <summary>
        /// Both conditions must hold, so a white flag reported with no game running lights nothing.
        /// </summary>
        protected override bool IsActiveBase(LedsGameData data) {
            return data.GameRunning && data.WhiteFlag;
        }

        public override void LoadDefaultSettings() {
            Color = System.Drawing.Color.White;
            BlinkEnabled = true;
        }
    }
}
