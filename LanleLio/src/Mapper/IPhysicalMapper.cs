using System.Drawing;

namespace LanleLio.Mapper
{
    /// <summary>
    /// Gives the colour that each physical LED of a device shows for a LED state.
    /// </summary>
    public interface IPhysicalMapper
    {
        /// <summary>
        /// Colour of one physical LED; ignoreBrightness leaves the state's brightness out.
        /// </summary>
        Color GetColor(int physicalIdx, LedDeviceState state, bool ignoreBrightness = false);

        /// <summary>
        /// Same, for devices whose LEDs can follow encoder positions.
        /// </summary>
        Color GetColor(int physicalIdx, LedDeviceState state, bool ignoreBrightness, int[] encoderPositions);

        /// <summary>
        /// Number of physical LEDs the mapper knows of; null when it does not say.
        /// </summary>
        int? GetPhysicalLedCount();
    }
}
