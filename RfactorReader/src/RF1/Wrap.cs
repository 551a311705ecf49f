/*
 * Pairs one rFactor 1 shared-memory snapshot with the player's vehicle entry taken from it.
 */
using rFactor1Data;

namespace RfactorReader.RF1
{
    public class Wrap
    {
        public rfShared Data { get; set; }
        public rfVehicleInfo CurrentPlayer { get; set; }


    }
}
