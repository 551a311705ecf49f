// Written for the QuaroNex device registry: the LED managers of the QuaroNex P1-Eau Rouge EVO, Eau Rouge Apex, Beau Rivage
// and Arnage; no file declared them. Built over LanleLio's QuaroNex drivers from the registry's entries; where no file
// gives what a driver needs to find or light the device, the manager opens none (LedsGenericManager.GetDriver).
using LanleLio;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// 22 LEDs, the QuaroNex panel driver's own count; no file gives the port ids the device is found by, so none is opened.
    /// </summary>
    public class QuaroNexP1EauRougeEVOManager : LedsGenericManager<QuaroNex>
    {
    }

    /// <summary>
    /// 22 LEDs and 15 RGB buttons over 56 raw LEDs; no file gives how those map onto the device, so none is opened.
    /// </summary>
    public class QuaroNexP1EauRouge2Manager : LedsGenericManager<QuaroNex2>
    {
    }

    /// <summary>
    /// Same layout as the Eau Rouge Apex; no file gives how its LEDs map onto the device, so none is opened.
    /// </summary>
    public class QuaroNexQuaroNexBeauRivageManager : LedsGenericManager<QuaroNex2>
    {
    }

    /// <summary>
    /// 20 LEDs on the QuaroNex panel driver, found on the serial port with the registry's ids 0x1112/0x1112.
    /// </summary>
    public class QuaroNexArnageManager : LedsGenericManager<QuaroNex>
    {
        public override QuaroNex GetDriver() => (QuaroNex)QuaroNex.GetDevice(20, new SerialPortRequest(0x1112, 0x1112));
    }
}
