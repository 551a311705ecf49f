/*
 * Maps a displacement in the -1 to 1 range to unsigned output counts of 16, 24 or 10 bits.
 */
using static TaltaZa.Extensions.MathExtensions;

namespace SimHub.Plugins.Motion.Outputs
{
    public static class BitDepthConversions
    {
        public static ushort ConvertTo16Bits(this double displacement)
        {
            // Example: 0 gives 0.5 × 65536 = 32768, and 1 gives 65536, which is clamped to 65535.
            return (ushort)((displacement / 2d + .5) * 65536).Clamp(0, 65535);
        }

        public static uint ConvertTo24Bits(double displacement)
        {
            return (uint)((displacement / 2d + .5) * 0xFFFFFF).Clamp(0, 0xFFFFFF);
        }

        public static ushort ConvertTo10Bits(double displacement)
        {
            return (ushort)((displacement / 2d + .5) * (1024)).Clamp(0, 1023);
        }
    }
}
