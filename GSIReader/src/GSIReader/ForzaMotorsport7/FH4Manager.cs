/*
 * Sets up Forza Horizon 4 on the shared Forza manager, with FH4Packet and a length of 324.
 */
namespace GSIReader.ForzaMotorsport7
{
    public class FH4Manager : ForzaManager<FH4Packet>
    {
        public FH4Manager() : base("Forza Horizon 4") { }
        protected override int PacketLength => 324;
    }
}
