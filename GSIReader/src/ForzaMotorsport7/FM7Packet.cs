/*
 * Packet layout: only the shared block followed directly by the dash block. Both getters return a
 * block to ForzaManager.
 */
using GameReaderCommon;

namespace GSIReader.ForzaMotorsport7
{
    public struct FM7Packet : IForzaPacket
    {

        [ExposeName("")]
        public ForzaPacket Common;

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
