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

        /// <summary>
        /// The top link floor projection, narrowed from double to float, is used as the
        /// platform-side anchor.
        /// </summary>
        public Vector3 GetPlatformAttachmentLocal()
        {
            var a = rotaryActuatorConfig.TopLinkConfig.FloorProjection;
            return new Vector3((float)a.X, (float)a.Y, (float)a.Z);
        }

        public float GetRodLength()
        {
            return (float)rotaryActuatorConfig.RodLength;
        }

        /// <summary>
        /// Maps input percent to crank rotation, then to the crank tip position.
        /// </summary>
        public Vector3 GetRodTipWorld(float inputPercent)
        {
            var a = rotaryActuatorConfig.GetCrankExtremity(rotaryActuatorConfig.GetDefaultAngle(rotaryActuatorConfig.CrankRotationFromPercent(inputPercent)));
            // Z is made relative to the neutral platform height, e.g. a tip at 300 with neutral
            // 250 gives 50.
            var avec3 = new Vector3((float)a.X, (float)a.Y, (float)(a.Z - rotaryActuatorConfig.TopLinkConfig.NeutralPlatformPosition.Z));
            return avec3;
        }
    }
}
