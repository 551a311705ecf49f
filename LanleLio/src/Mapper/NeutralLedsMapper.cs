/*
 * Maps each physical index directly onto the same slot of LedsState and scales it by
 * RpmBrightness, or by 1 when the state is null, unless ignoreBrightness is set. The LED count is
 * whatever Max holds, and encoder positions play no part.
 */
using System.Drawing;
using TaltaZa;

namespace LanleLio.Mapper
{
    public class NeutralLedsMapper : MapperBase, IPhysicalMapper
    {
        public int? Max { get; set; }

        public NeutralLedsMapper(int? max = null)
        {
            Max = max;
        }

        public Color GetColor(int physicalIdx, LedDeviceState state, bool ignoreBrightness = false)
        {
            if (ignoreBrightness) return GetColor(state?.LedsState, physicalIdx);
            return GetColor(state?.LedsState, physicalIdx).ApplyBrightness(state?.RpmBrightness ?? 1.0, HSLPreference);
        }

        public int? GetPhysicalLedCount()
        {
            return Max;
        }

        public Color GetColor(int physicalIdx, LedDeviceState state, bool ignoreBrightness, int[] encoderPositions)
        {
            return GetColor(physicalIdx, state, ignoreBrightness);
        }
    }
}
