namespace SimHub.Plugins.BrightnessControl
{
    /// <summary>
    /// Global brightness mode; each preset keeps one brightness per mode.
    /// </summary>
    public enum BrightnessMode
    {
        Day,
        Night
    }
}
