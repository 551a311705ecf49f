using System.Drawing;
using System.Linq;

namespace LanleLio.Mapper
{
    /// <summary>
    /// Mapper built from a list of maps: exploded in order, the n-th primitive is physical LED n.
    /// </summary>
    public class PhysicalMapper : MapperBase, IPhysicalMapper
    {
        private readonly IMapPrimitive[] primitives;

        public PhysicalMapper(params IMap[] maps)
        {
            primitives = (maps ?? new IMap[0]).Where(i => i != null).SelectMany(i => i.Explode()).ToArray();
        }

        public int? GetPhysicalLedCount()
        {
            return primitives.Length;
        }

        public Color GetColor(int physicalIdx, LedDeviceState state, bool ignoreBrightness = false)
        {
            return GetColor(physicalIdx, state, ignoreBrightness, null);
        }

        /// <summary>
        /// Reads the colour from the state array of the primitive's kind, scales it by the brightness
        /// its BrightnessSource names (unless ignoreBrightness), then filters it and puts the channels
        /// in its colour order. Ignored or unknown positions, and logical indices the state does not
        /// hold, give black.
        /// </summary>
        public Color GetColor(int physicalIdx, LedDeviceState state, bool ignoreBrightness, int[] encoderPositions)
        {
            if (physicalIdx < 0 || physicalIdx >= primitives.Length)
            {
                return Color.Black;
            }

            var map = primitives[physicalIdx];
            Color color;
            double brightness;
            switch (map)
            {
                case LedMap _:
                    color = GetColor(state?.LedsState, map.LogicalIdx);
                    brightness = state?.RpmBrightness ?? 1;
                    break;
                case ButtonEncoderPositionMap pointer:
                    // While the encoder stands at the pointer's position, the LED takes the colour of
                    // the selected source button instead of its own.
                    var pointed = encoderPositions != null && pointer.EncoderIndex >= 0 && pointer.EncoderIndex < encoderPositions.Length
                        && encoderPositions[pointer.EncoderIndex] == pointer.EncoderPosition;
                    color = GetColor(state?.ButtonsState, pointed ? pointer.SelectedSourceButtonLogicalIndex : pointer.LogicalIdx);
                    brightness = state?.ButtonsBrightness ?? 1;
                    break;
                case ButtonMap _:
                    color = GetColor(state?.ButtonsState, map.LogicalIdx);
                    brightness = state?.ButtonsBrightness ?? 1;
                    break;
                case EncoderMap _:
                    color = GetColor(state?.EncodersState, map.LogicalIdx);
                    brightness = state?.EncodersBrightness ?? 1;
                    break;
                case MatrixMap _:
                    color = GetColor(state?.MatrixState, map.LogicalIdx);
                    brightness = state?.MatrixBrightness ?? 1;
                    break;
                default:
                    return Color.Black;
            }

            switch (map.BrightnessSource)
            {
                case BrightnessSource.Fixed100:
                    brightness = 1;
                    break;
                case BrightnessSource.Single:
                case BrightnessSource.MainBrightness:
                    brightness = state?.RpmBrightness ?? 1;
                    break;
                case BrightnessSource.ButtonboardBrightness:
                    brightness = state?.ButtonsBrightness ?? 1;
                    break;
            }

            if (!ignoreBrightness)
            {
                color = TaltaZa.ColorBrightness.ApplyBrightness(color, brightness, HSLPreference);
            }

            return ColorHelper.MixColors(map.ColorOrder, color, map.ColorFilter);
        }

        public bool ContainsTelemetry(int logicalIdx) => primitives.Any(i => i is LedMap && i.LogicalIdx == logicalIdx);

        public bool ContainsButton(int logicalIdx) => primitives.Any(i => i is ButtonMap && i.LogicalIdx == logicalIdx);

        public bool ContainsEncoder(int logicalIdx) => primitives.Any(i => i is EncoderMap && i.LogicalIdx == logicalIdx);

        public bool ContainsMatrix(int logicalIdx) => primitives.Any(i => i is MatrixMap && i.LogicalIdx == logicalIdx);
    }
}
