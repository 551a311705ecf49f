/*
 * Sets up Forza Horizon 5 on the shared Forza manager, reusing the FH4Packet layout and the same
 * 324 length.
 */
namespace GSIReader.ForzaMotorsport7
{
    public class FH5Manager : ForzaManager<FH4Packet>
    {
        public FH5Manager() : base("Forza Horizon 5") { }
        protected override int PacketLength => 324;
    }
}
