/*
 * Lets callers pass encoder positions without a brightness flag; the call forwards with
 * ignoreBrightness false, so brightness is applied.
 */
using System.Drawing;

namespace LanleLio.Mapper
{
    public static class IPhysicalMapperExtensions
    {
        public static Color GetColor(this IPhysicalMapper mapper, int physicalIdx, LedDeviceState state, int[] encoderPositions)
        {
            return mapper.GetColor(physicalIdx, state, false, encoderPositions);
        }
    }
}
