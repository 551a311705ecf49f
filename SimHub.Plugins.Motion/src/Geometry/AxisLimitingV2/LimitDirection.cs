/*
 * Both, positive or negative limit direction; Both is the default value.
 */
namespace SimHub.Plugins.Motion.Geometry.AxisLimitingV2;

public enum LimitDirection
{
    Both, Positive, Negative
}
