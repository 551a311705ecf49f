namespace SimHub.Plugins.DataPlugins.ShakeItV3.EffectsContainers
{
    /// <summary>
    /// Kind of hardware an output manager drives; a container marked Any is offered for all of them.
    /// </summary>
    public enum OutputMode
    {
        Any,
        Shakers,
        Motors,
        MotorsWithFrequency,
        RPM
    }
}
