/*
 * Maps each physical index straight onto the same slot of ButtonsState and scales it by
 * ButtonsBrightness unless ignoreBrightness is set; a null state gives brightness 1. Max is
 * reported as the physical LED count, and encoder positions are ignored.
 */
using System.Drawing;
using TaltaZa;

namespace LanleLio.Mapper
{
    public class NeutralButtonsMapper : MapperBase, IPhysicalMapper
    {
        public int? Max { get; set; }

        

        public NeutralButtonsMapper(int? max = null)
        {
            Max = max;
        }
        


        public Color GetColor(int physicalIdx, LedDeviceState state, bool ignoreBrightness = false)
        {
            if (ignoreBrightness) return GetColor(state?.ButtonsState, physicalIdx);
            return GetColor(state?.ButtonsState, physicalIdx).ApplyBrightness(state?.ButtonsBrightness ?? 1.0, HSLPreference);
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
