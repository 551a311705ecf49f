namespace LanleLio
{
    /// <summary>
    /// A wheel whose encoder LEDs can show the absolute encoder positions, shifted by an offset.
    /// </summary>
    public interface ISimagicEncoders
    {
        bool UseAbsoluteEncodersLights { get; set; }

        int AbsoluteEncodersLightsOffset { get; set; }

        int[] GetEncodersPositions();

        /// <summary>
        /// Makes the next LED update go through even when the LED state is unchanged.
        /// </summary>
        void SettingsChanged();
    }
}
