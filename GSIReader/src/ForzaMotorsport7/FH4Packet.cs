/*
 * Packet layout: the shared block, a hidden float, two damage floats, then the dash block. Field
 * order sets the bytes that marshalling reads.
 */
using GameReaderCommon;

namespace GSIReader.ForzaMotorsport7
{
    public struct FH4Packet : IForzaPacket
    {

        [ExposeName("")]
        public ForzaPacket Common;
        
        [DoNotExpose]
        public float Reserved;

        public float Damage1;

        public float Damage2;
        
        [ExposeName("")]
        public Dash Dash;

        public ForzaPacket GetCommon()
        {
            return Common;
        }

        public Dash GetDash()
        {
            return Dash;
        }
    }
}
