namespace SimHub.Plugins.DataPlugins.ShakeItV3.Settings.Audio
{
    /// <summary>
    /// FMOD buffer size of a sound output: the driver's default, a low one or the smallest.
    /// </summary>
    public enum AudioLatencyMode
    {
        Stable = 0,
        Low = 1,
        Minimum = 2
    }
}
