namespace SimHub.Plugins.Motion.Models
{
    /// <summary>
    /// Groups of units that are generally interchangeable.
    /// </summary>
    public enum UnitFamily
    {
        None,
        Length,
        Angles,
        Acceleration,
        Velocity,
        AngularRate,
        Percent,
    }
}
