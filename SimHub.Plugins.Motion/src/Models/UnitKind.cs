/*
 * Lists the units a motion value can use. Each member carries a UnitMetadata attribute with a
 * symbol, a descriptive name, a numeric format pattern such as 0.000, and a UnitFamily grouping
 * interchangeable units.
 */
namespace SimHub.Plugins.Motion.Models
{
    public enum UnitKind
    {
        [UnitMetadata("N/A", "N/A", "0.0", UnitFamily.None)]
        None,
        [UnitMetadata("°", "degrees", "0.0", UnitFamily.Angles)]
        Degrees,
        [UnitMetadata("rad", "radians", "0.000", UnitFamily.Angles)]
        Radians,
        /// <summary>
        /// Counts hundredths of a degree, so 1234 stands for 12.34°, shown with no decimals.
        /// </summary>
        [UnitMetadata("x0.01°", "x0.01° degrees", "0", UnitFamily.Angles)]
        CentiDegrees,
        [UnitMetadata("mm", "millimeters", "0.0", UnitFamily.Length)]
        Millimeters,
        [UnitMetadata("m", "meters", "0.000", UnitFamily.Length)]
        Meters,
        /// <summary>
        /// Percent and PercentZeroToOne share the % symbol and differ only in scale: 50 here equals
        /// 0.5 in PercentZeroToOne.
        /// </summary>
        [UnitMetadata("%", "percent (0 to 100)", "0", UnitFamily.Percent)]
        Percent,
        [UnitMetadata("%", "percent (0 to 1)", "0", UnitFamily.Percent)]
        PercentZeroToOne,
        [UnitMetadata("m/s", "meters/s", "0.0", UnitFamily.Velocity)]
        MetersPerSecond,
        [UnitMetadata("cm/s", "centimeters/s", "0.0", UnitFamily.Velocity)]
        CentimetersPerSecond,
        [UnitMetadata("m/s²", "meters/s²", "0.0", UnitFamily.Acceleration)]
        MetersPerSecondsSquared,
        [UnitMetadata("°/s", "degrees/s", "0.0", UnitFamily.AngularRate)]
        DegreesPerSecond,
        [UnitMetadata("rad/s", "radians/s", "0.000", UnitFamily.AngularRate)]
        RadiansPerSecond,
    }
}
