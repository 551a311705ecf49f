/*
 * Defines the 86-byte telemetry record in two forms. GetTelemetryPacketInternal mirrors the wire
 * reply and is what Decode marshals into. GetTelemetryPacket repeats its fields and adds
 * ReceivedAt for consumers. Pack = 1 removes padding, so fields sit back to back in declaration
 * order.
 */
using System.Runtime.InteropServices;

namespace NoLimits2Reader
{
    // Declare a managed structure
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GetTelemetryPacket
    {
        public byte Start;
        /// <summary>
        /// Sits at offset 1, directly after Start, because Pack = 1 leaves no alignment gap.
        /// </summary>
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
        /// <summary>
        /// Not part of the wire data; the client sets it when the packet is stored.
        /// </summary>
        public System.TimeSpan ReceivedAt;
    }
    
    // Declare a managed structure
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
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

        /// <summary>
        /// The last byte, at offset 85: the fields before it take 1 + 2 + 4 + 2 + 32 + 44 = 85
        /// bytes.
        /// </summary>
        public byte End;
    }
}
