using System.Runtime.InteropServices;

namespace SimHub.Plugins.Motion.MotionCompensation.OpenXR.CorEstimator
{
    /// <summary>
    /// Explicit layout shared with native code, so every offset must stay fixed.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct EstimatorTelemetry
    {
        // Raw output tap
        [FieldOffset(0)] public double Sway;
        [FieldOffset(8)] public double Surge;
        [FieldOffset(16)] public double Heave;
        [FieldOffset(24)] public double Yaw;
        [FieldOffset(32)] public double Roll;
        [FieldOffset(40)] public double Pitch;
        /// <summary>
        /// Active is a one-byte bool at 48; bytes 49 to 55 are unassigned and Unused fills 56 to
        /// 63.
        /// </summary>
        [FieldOffset(48)] public bool Active;
        [FieldOffset(56), MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Unused; // Alignment padding

        // Global Offset tap
        [FieldOffset(64)] public double OffsetSway;
        [FieldOffset(72)] public double OffsetSurge;
        [FieldOffset(80)] public double OffsetHeave;
        [FieldOffset(88)] public double OffsetYaw;
        [FieldOffset(96)] public double OffsetRoll;
        [FieldOffset(104)] public double OffsetPitch;

        // Connection Status
        [FieldOffset(112)] public bool Connected;
        /// <summary>
        /// Ready is the byte after Connected, so each flag reads its own byte.
        /// </summary>
        [FieldOffset(113)] public bool Ready;

        // Padding to round out the struct size to a safe aligned boundary (e.g., 512 bytes)
        [FieldOffset(120), MarshalAs(UnmanagedType.ByValArray, SizeConst = 512 - 120)]
        public byte[] Reserved;
    };
}
