namespace LanleLio.Mapper
{
    /// <summary>
    /// Which brightness of the LedDeviceState scales a mapped LED.
    /// </summary>
    public enum BrightnessSource
    {
        /// <summary>
        /// The brightness of the LED's own kind: RPM for telemetry LEDs, buttons, encoders or matrix.
        /// </summary>
        Default,

        /// <summary>
        /// Always full brightness: the device applies its own.
        /// </summary>
        Fixed100,

        /// <summary>
        /// One brightness for the whole device, the main (RPM) brightness, whatever the LED's kind.
        /// </summary>
        Single,

        /// <summary>
        /// The main (RPM) brightness.
        /// </summary>
        MainBrightness,

        /// <summary>
        /// The buttons brightness.
        /// </summary>
        ButtonboardBrightness,
    }
}
