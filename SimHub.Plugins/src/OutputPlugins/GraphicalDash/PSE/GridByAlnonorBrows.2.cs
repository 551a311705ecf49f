/*
 * Supplies the LED driver for one device: GetDriver asks AlnoNorUniversal.GetDevice for a device
 * matching the two fixed SerialPortRequest values, using a NeutralLedsMapper, and casts the result
 * to AlnoNorUniversal.
 */
using LanleLio;
using System.IO.Ports;
using System.Timers;
using TaltaZa;
using LanleLio.Interfaces;
using TaltaZa.Extentions;
using System.Windows.Forms;
using System.Collections.Concurrent;
using LanleLio.Mapper;
using TaltaZa.Serial;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class GridByAlnonorBrows : LedsGenericManager<AlnoNorUniversal>
    {
        public override AlnoNorUniversal GetDriver()
        {
            return (AlnoNorUniversal)AlnoNorUniversal.GetDevice(
                  new NeutralLedsMapper(),
                  new SerialPortRequest(0x4D8, 0xE690));
        }
    }
}
