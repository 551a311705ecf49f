/*
 * Static-color status effect shown only while a game runs and the green flag is set, with steady
 * green as the default.
 */
using System;
using SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Attributes;
using SimHub.Plugins.DataPlugins.RGBDriverCommon;

namespace SimHub.Plugins.DataPlugins.RGBDriver.LedsContainers.Flags {
    [ContainerMetadata(0, "Green flag ON", "Generates a static effect when the Green flag is ON", "Status leds")]
    public class GreenFlagContainer : StaticColorContainerBase {
        /// <summary>
        /// Both conditions must hold, so a green flag reported with no game running lights nothing.
        /// </summary>
        protected override bool IsActiveBase(LedsGameData data) {
            return data.GameRunning && data.GreenFlag;
        }

        public override void LoadDefaultSettings() {
            Color = System.Drawing.Color.Green;
            BlinkEnabled = false;
        }
    }
}
