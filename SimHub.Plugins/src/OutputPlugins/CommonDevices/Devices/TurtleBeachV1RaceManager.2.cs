/*
 * Sends raw byte frames to a TurtleBeachV1RaceDriver through the generic USB manager. The product
 * id used to fetch the driver is a settable property, and DisplayCore passes each byte array to
 * Display.
 */
using SimHub.Plugins.OutputPlugins.DisplaySerialDash.Managers;
using LanleLio;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class TurtleBeachV1RaceManager : USBGenericManager<TurtleBeachV1RaceDriver, byte[]>
    {
        public override TurtleBeachV1RaceDriver GetDriver()
        {
            // Pid is read each time GetDriver runs, so setting it beforehand changes which device
            // the next lookup asks for.
            return TurtleBeachV1RaceDriver.GetDevice(Pid);
        }

        protected override bool DisplayCore(TurtleBeachV1RaceDriver device, byte[] data, bool force)
        {
            return device.Display(data, force);
        }

        /// <summary>
        /// Defaults to 28791 and can be changed from outside before the driver is fetched.
        /// </summary>
        public int Pid { get; set; } = 28791;
    }
}
