/*
 * Drives the LED gear display through the generic USB manager. Callers pack a gear string and a
 * brightness into a SymProjectsLedGearManagerGearCommand, and DisplayCore unpacks it into one
 * SendLeds call on the device that GetDriver fetched with 512.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.DisplaySerialDash.Managers;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;
using static SimHub.Plugins.OutputPlugins.CommonDevices.Devices.SymProjectsIFlagManager;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class SymProjectsLedGearManager : USBGenericManager<SymProjectsLedGear, SymProjectsLedGearManagerGearCommand>
    {
        public override SymProjectsLedGear GetDriver()
        {
            return SymProjectsLedGear.GetDevice(512);
        }

        protected override bool DisplayCore(SymProjectsLedGear device, SymProjectsLedGearManagerGearCommand data, bool force)
        {
            // Splits the command into its gear text and brightness; GIMaxDevice may send a single
            // space as the gear to blank the display.
            return device.SendLeds(data.Gear, data.Brightness, force);
        }
    }

    /// <summary>
    /// Holds the data for one display frame: the gear text, such as "N" or " ", and an integer
    /// brightness taken from the GIMax brightness preset.
    /// </summary>
    public class SymProjectsLedGearManagerGearCommand
    {
        public string Gear { get; set; }
        public int Brightness { get; set; }
    }
    
}
