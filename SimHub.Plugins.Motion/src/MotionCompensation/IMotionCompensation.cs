/*
 * Defines a motion compensation component with allocation by a global activation flag, a
 * per-update call, and Failed and ConfigurationOK status flags.
 */
using SimHub.Plugins.Motion.Geometry;
using SimHub.Plugins.Motion.MotionCompensation._6DofData;

namespace SimHub.Plugins.Motion.MotionCompensation
{

    interface IMotionCompensation
    {
        /// <summary>
        /// Takes the composite geometry result, primary and secondary six-axis settings, filter
        /// settings, an override, sensor values, and going-to-zero and continuous-yaw flags.
        /// </summary>
        void Update(
            CompositeGeometryResult conpositeGeometryResult,
            SixDofsMotionCompensationSettings sixDofsMotionCompensationSettings,
            SixDofsMotionCompensationSettings secondarySixDofsMotionCompensationSettings,
            MotionCompensationFilterSettings MotionCompensationFilterSettings,
            MotionCompensationOverride motionCompensationOverride,
            SensorValues sensorValues,
            bool isGoingToZero,
            bool continousYaw);

        void Allocate(bool globalActivation);

        MotionCompensationSettingsBase SettingsBase { get; }

        bool Failed { get; set; }
        bool ConfigurationOK { get; set; }
    }

    /// <summary>
    /// Both interfaces have no access modifier, so they are internal to this assembly; this one
    /// types Settings to a specific MotionCompensationSettingsBase subclass.
    /// </summary>
    interface IMotionCompensation<TSettings>: IMotionCompensation
        where TSettings : MotionCompensationSettingsBase
    {
        TSettings Settings { get; }
    }

}
