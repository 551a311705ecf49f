/*
 * Static-color status effect shown only while a game runs and the black flag is set, with red
 * blinking as the default.
 */
using System;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Flags {
    [ContainerMetadata(0, "Black flag ON", "Generates a static effect when the black flag is ON", "Status leds")]
    public class BlackFlagContainer : StaticColorContainerBase {
        /// <summary>
        /// Both conditions must hold, so a black flag reported with no game running lights nothing.
        /// </summary>
        protected override bool IsActiveBase(LedsGameData data) {
            return data.GameRunning && data.BlackFlag;
        }

        public override void LoadDefaultSettings() {
            Color = System.Drawing.Color.Red;
            BlinkEnabled = true;
        }
    }
}
