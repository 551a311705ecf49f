/*
 * Plain data holders: a save file is a list of LEDs, each with an integer ID, a hex string and a
 * brightness.
 */
using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.RGBMatrixDriver.PSP {
    public class PSPSaveFile {
        public List<Led> Leds { get; set; }
    }

    public class Led {
        public int LedID { get; set; }
        public string HexString { get; set; }
        public int Brightness { get; set; }
    }
}
