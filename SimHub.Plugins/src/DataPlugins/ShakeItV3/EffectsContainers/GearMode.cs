namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// Which gear changes the gear shift effect pulses on.
    /// </summary>
    public enum GearMode
    {
        Always,
        WhenDesengagingGear,
        WhenEngagingGear
    }
}
