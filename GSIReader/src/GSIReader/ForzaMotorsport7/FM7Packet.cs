/*
 * Lays out a Forza Motorsport 7 packet as the common Forza block directly followed by dashboard
 * data, with no floats in between.
 */
using GameReaderCommon;

namespace GSIReader.ForzaMotorsport7
{
    public struct FM7Packet : IForzaPacket
    {
        [ExposeName]
        public ForzaPacket Common;

        [ExposeName]
        public Dash Dash;

        public ForzaPacket GetCommon() => Common;
        public Dash GetDash() => Dash;
    }
}
