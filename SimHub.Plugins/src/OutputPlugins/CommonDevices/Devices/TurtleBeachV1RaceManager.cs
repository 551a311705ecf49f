/*
 * Manager that sends raw byte frames to a device driver located by a settable PID.
 */
using LanleLio;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.OutputPlugins.CommonDevices.Devices
{
    public class TurtleBeachV1RaceManager : USBGenericManager<TurtleBeachV1RaceDriver, byte[]>
    {
        /// <summary>
        /// Read by GetDriver each time it runs, so a new value only affects later driver lookups.
        /// </summary>
        public int Pid { get; set; } = 0x7077;
        public override TurtleBeachV1RaceDriver GetDriver()
        {
            return TurtleBeachV1RaceDriver.GetDevice(Pid);
        }
        protected override bool DisplayCore(TurtleBeachV1RaceDriver device, byte[] data, bool force)
        {
            return device.Display(data, force);
        }
    }
}
