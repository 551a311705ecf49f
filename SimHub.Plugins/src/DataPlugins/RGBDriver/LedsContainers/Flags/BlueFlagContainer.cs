/*
 * Static-color status effect shown only while a game runs and the blue flag is set, with blue
 * blinking as the default.
 */
using System;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Flags {
    [ContainerMetadata(0, "Blue flag ON", "Generates a static effect when the Blue flag is ON", "Status leds")]
    public class BlueFlagContainer : StaticColorContainerBase {
        /// <summary>
        /// Both conditions must hold, so a blue flag reported with no game running lights nothing.
        /// </summary>
        protected override bool IsActiveBase(LedsGameData data) {
            return data.GameRunning && data.BlueFlag;
        }

        public override void LoadDefaultSettings() {
            Color = System.Drawing.Color.Blue;
            BlinkEnabled = true;
        }
    }
}
