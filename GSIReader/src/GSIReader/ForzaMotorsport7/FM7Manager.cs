/*
 * Sets up Forza Motorsport 7 on the shared Forza manager, with FM7Packet and a shorter 311 length.
 */
namespace GSIReader.ForzaMotorsport7
{
    public class FM7Manager : ForzaManager<FM7Packet>
    {
        public FM7Manager() : base("Forza Motorsport 7") { }
        protected override int PacketLength => 311;
    }
}
