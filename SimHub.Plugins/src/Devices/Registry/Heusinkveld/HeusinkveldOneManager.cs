/*
 * Gets the device driver through GetDevice, using the default PID and a PhysicalMapper made of a
 * range map plus LEDs 0 and 8.
 */
using LanleLio;
using LanleLio.Mapper;
using SimHub.Plugins.OutputPlugins.GraphicalDash.PSE;

namespace SimHub.Plugins.Devices.Registry.Heusinkveld;
public class HeusinkveldOneManager : LedsGenericManager<HeusinkveldOneDriver>
{
    public override HeusinkveldOneDriver GetDriver()
    {
        return (HeusinkveldOneDriver)HeusinkveldOneDriver.GetDevice(new PhysicalMapper(new IMap[] { new LedRangeMap(1, 7), new LedMap(0), new LedMap(8) }), HeusinkveldOneDriver.DefaultPID);
    }
}
