using System.Runtime.InteropServices;

namespace NoLimits2Reader
{
    /// <summary>
    /// Same fields as GetTelemetryPacketInternal plus ReceivedAt, which ToPacket fills from the
    /// client's stopwatch. It is never marshalled from the wire, so its size need not match the
    /// 86-byte reply.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct GetTelemetryPacket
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
        public System.TimeSpan ReceivedAt;
    }
}
