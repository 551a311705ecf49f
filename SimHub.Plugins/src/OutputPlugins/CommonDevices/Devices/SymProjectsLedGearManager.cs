/*
 * Manager for a gear indicator device that sends a gear text and a brightness value, packed in a
 * small command object, to the driver's SendLeds.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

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
            return device.SendLeds(data.Gear, data.Brightness, force);
        }
    }
    /// <summary>
    /// Data unit passed to Display for this manager; DisplayCore unpacks both fields into a single
    /// send.
    /// </summary>
    public class SymProjectsLedGearManagerGearCommand
    {
        public string Gear { get; set; }
        public int Brightness { get; set; }
    }
}
