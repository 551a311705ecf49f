// Written for SimHub.Plugins: the LED manager of the Artura SPORT wheel, over LanleLio's OEMProtocolDriver
// (serial, with presets in EEPROM), from RenvenexRacingWheelDevice's use and the USB ids of RenvenexRacingDevicesRegistry.
using LanleLio;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.RenvenexRacing
{
    public class RenvenexMcLarenArturaSPORTSCManager : LedsGenericManager<OEMProtocolDriver>
    {
        /// <summary>
        /// The wheel's colours go in the buttons slot (see RenvenexRacingWheelDevice.DataUpdate), one per
        /// default colour; found on the serial port of the wireless receiver (0x1050: the registry gives the USB
        /// wheel, 0x1051, to the HID RenvenexRacingArturaManager).
        /// </summary>
        public override OEMProtocolDriver GetDriver()
        {
            return OEMProtocolDriver.GetDevice(0, 14, null, null, true, new SerialPortRequest(0x35EE, 0x1050)) as OEMProtocolDriver;
        }
    }
}
