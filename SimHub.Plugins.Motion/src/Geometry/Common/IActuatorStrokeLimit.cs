/*
 * Stroke limit contract: a configured value, an enable flag, a read-only effective value, and an
 * effective heave offset returned by a method.
 */
namespace SimHub.Plugins.Motion.Geometry.Common
{
    public interface IActuatorStrokeLimit
    {
        double ActuatorsStrokeLimitEffective { get; }

        double ActuatorsStrokeLimit { get; set; }

        bool EnableActuatorStrokeLimit { get; set; }

        double EffectiveHeaveOffset();
    }
}
