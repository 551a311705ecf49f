/*
 * Lays out a Forza Horizon packet: the common Forza block, then three floats, then dashboard data.
 * The getters pass both blocks to shared code through IForzaPacket. Field order sets the
 * marshalled byte offsets, so reordering fields shifts every later one.
 */
using GameReaderCommon;

namespace GSIReader.ForzaMotorsport7
{
    public struct FH4Packet : IForzaPacket
    {
        [ExposeName]
        public ForzaPacket Common;

        [DoNotExpose]
        public float Reserved;
        public float Damage1;
        public float Damage2;
        [ExposeName]
        public Dash Dash;

        public ForzaPacket GetCommon() => Common;
        public Dash GetDash() => Dash;
    }
}
