/*
 * Adapts a rotary actuator configuration to IActuatorProxy and narrows its double-based geometry
 * to float Vector3 values. It supplies the rod length, a platform attachment point taken from the
 * top link's floor projection, and a crank tip position for an input percent.
 */
using System.Numerics;
using SimHub.Plugins.Motion.Geometry.G6Stewart.FK;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators.Rotary
{
    public class RotaryActuatorProxy : IActuatorProxy
    {
        private RotaryActuatorConfig rotaryActuatorConfig;

        public RotaryActuatorProxy(RotaryActuatorConfig rotaryActuatorConfig)
        {
            this.rotaryActuatorConfig = rotaryActuatorConfig;
        }

        public Vector3 GetPlatformAttachmentLocal()
        {
            var floorProjection = rotaryActuatorConfig.TopLinkConfig.FloorProjection;
            return new Vector3((float)floorProjection.X, (float)floorProjection.Y, (float)floorProjection.Z);
        }

        public float GetRodLength()
        {
            return (float)rotaryActuatorConfig.RodLength;
        }

        public Vector3 GetRodTipWorld(float inputPercent)
        {
            // The input percent becomes a crank rotation, the rotation becomes an angle, and the
            // angle gives the crank's end point.
            var crankTip = rotaryActuatorConfig.GetCrankExtremity(rotaryActuatorConfig.GetDefaultAngle(rotaryActuatorConfig.CrankRotationFromPercent(inputPercent)));
            // Subtracting the neutral platform Z makes the tip height relative to the platform's
            // neutral position. X and Y pass through unchanged.
            return new Vector3((float)crankTip.X, (float)crankTip.Y, (float)(crankTip.Z - rotaryActuatorConfig.TopLinkConfig.NeutralPlatformPosition.Z));
        }
    }
}
