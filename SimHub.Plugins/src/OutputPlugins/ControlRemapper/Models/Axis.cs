/*
 * Joystick axes a control can map, from rotation and position through acceleration, velocity,
 * force and torque axes and sliders.
 */
namespace SimHub.Plugins.OutputPlugins.ControlRemapper.Models
{
    public enum Axis
    {
        None = 0,
        /// <summary>
        /// Rx takes 1 and each later member adds one, so X is 4 and ForceSliders2 is 29; inserting
        /// a member shifts every later value.
        /// </summary>
        Rx,
        Ry,
        Rz,

        X,
        Y,
        Z,

        AccelerationX,
        AccelerationY,
        AccelerationZ,

        AccelerationSlider1,
        AccelerationSlider2,

        VelocitySlider1,
        VelocitySlider2,

        Slider1,
        Slider2,

        AngularVelocityX,
        AngularVelocityY,
        AngularVelocityZ,

        AngularAccelerationX,
        AngularAccelerationY,
        AngularAccelerationZ,

        ForceX,
        ForceY,
        ForceZ,

        TorqueX,
        TorqueY,
        TorqueZ,

        ForceSliders1,
        ForceSliders2

    }
}
