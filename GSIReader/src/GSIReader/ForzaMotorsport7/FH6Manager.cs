/*
 * Sets up Forza Horizon 6 on the shared Forza manager, with its own FH6Packet type and a 324
 * length.
 */
namespace GSIReader.ForzaMotorsport7
{
    public class FH6Manager : ForzaManager<FH6Packet>
    {
        public FH6Manager() : base("Forza Horizon 6") { }
        protected override int PacketLength => 324;
    }
}
