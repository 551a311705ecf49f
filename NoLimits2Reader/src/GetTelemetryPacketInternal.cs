using System.Runtime.InteropServices;

namespace NoLimits2Reader
{
    /// <summary>
    /// Wire layout of the telemetry reply. Field order and Pack = 1 must match the bytes exactly,
    /// 86 in all. Every field is byte-reversed on decode, so each must be a fixed-size numeric
    /// type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct GetTelemetryPacketInternal
    {
        public byte Start;
        public ushort MessageTypeID;
        public uint RequestID;
        public ushort Datasize;
        public int StateFlags;
        public uint CurrentRenderedFrameNumber;
        public int ViewMode;
        public int CurrentCoaster;
        public int SoasterStyleId;
        public int CurrentTrain;
        public int CurrentCar;
        public int CurrentSeat;
        public float Speed;
        public float PositionX;
        public float PositionY;
        public float PositionZ;
        public float RotationQuaternionX;
        public float RotationQuaternionY;
        public float RotationQuaternionZ;
        public float RotationQuaternionW;
        public float GForceX;
        public float GForceY;
        public float GForceZ;
        public byte End;
    }
}
