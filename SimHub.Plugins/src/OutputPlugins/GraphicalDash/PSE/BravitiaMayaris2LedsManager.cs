using LanleLio;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    /// <summary>
    /// Bravitia Mayaris 2 wheel (serial port, vendor 17842, product 25176) over the Bravitia standard protocol:
    /// its 17 shift lights, then its 14 button LEDs.
    /// </summary>
    public class BravitiaMayaris2LedsManager : LedsGenericManager<BravitiaStandardProtocolDriver>
    {
        public override BravitiaStandardProtocolDriver GetDriver() => (BravitiaStandardProtocolDriver)BravitiaStandardProtocolDriver.GetDevice(
            new PhysicalMapper(new LedRangeMap(0, 17), new ButtonRangeMap(0, 14)), new SerialPortRequest(17842, 25176));
    }
}
