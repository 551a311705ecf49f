using System.Runtime.InteropServices;

namespace GSIReader.Furidashi
{
    /// <summary>
    /// The game's "B" telemetry datagram, little-endian and packed, in wire order. Angles are in
    /// radians, accelerations in g, speed in km/h and suspension travel in metres.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct FuridashiPacket_GameData_B
    {
        public float speed;
        public float RPM;
        public int gear;

        public float headings;
        public float pitch;
        public float roll;

        public float acc_latitude;
        public float acc_longitude;
        public float acc_vertical;

        public float suspension_FL;
        public float suspension_FR;
        public float suspension_RL;
        public float suspension_RR;

        public float traction_loss;
    }
}
