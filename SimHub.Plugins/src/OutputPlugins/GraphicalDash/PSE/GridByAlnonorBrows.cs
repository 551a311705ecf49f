/*
 * Builds a serial-port AlnoNorUniversal driver with a neutral LED mapper for one fixed port
 * request, and offers no serial-number selection.
 */
using LanleLio;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    //these wheels leds are mapped directly to simhub    
    public class GridByAlnonorBrows : LedsGenericManager<AlnoNorUniversal>
    {
        public override AlnoNorUniversal GetDriver()
        {
            return AlnoNorUniversal.GetDevice(new NeutralLedsMapper(),
                new SerialPortRequest(1240, 0xE690)); //59024
        }
    }
}
