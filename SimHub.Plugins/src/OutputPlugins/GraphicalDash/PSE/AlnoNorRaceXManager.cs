/*
 * Supplies the LED manager for one device type by calling AlnoNorRaceXDriver.GetDevice with a
 * fixed code.
 */
using LanleLio;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.PSE
{
    public class AlnoNorRaceXManager : LedsGenericManager<AlnoNorRaceXDriver>
    {
        public override AlnoNorRaceXDriver GetDriver() => AlnoNorRaceXDriver.GetDevice(0xe903);
    }
}
