/*
 * Uses the same layout as FH4Packet: the common block, three floats, then the dashboard. The
 * getters pass the common block and dashboard through IForzaPacket. Field order fixes each
 * marshalled offset, so reordering fields moves later data.
 */
using GameReaderCommon;

namespace GSIReader.ForzaMotorsport7
{
    public struct FH6Packet : IForzaPacket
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
