/*
 * Adapts a LinearActuatorConfig to the IActuatorProxy interface, keeping the configuration passed
 * to the constructor in a field for the life of the proxy.
 */
using System;
using System.Numerics;
using SimHub.Plugins.Motion.Geometry.G6Stewart.FK;

namespace SimHub.Plugins.Motion.Geometry.Common.Actuators.Linear
{
    public class LinearActuatorProxy : IActuatorProxy
    {
        private LinearActuatorConfig linearActuatorConfig;

        public LinearActuatorProxy(LinearActuatorConfig linearActuatorConfig)
        {
            this.linearActuatorConfig = linearActuatorConfig;
        }

        public Vector3 GetPlatformAttachmentLocal()
        {
            throw new NotSupportedException();
        }

        public float GetRodLength()
        {
            throw new NotSupportedException();
        }

        public Vector3 GetRodTipWorld(float inputPercent)
        {
            throw new NotSupportedException();
        }
    }

}
