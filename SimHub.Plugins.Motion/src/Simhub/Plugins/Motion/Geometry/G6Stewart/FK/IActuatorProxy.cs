/*
 * A forward-kinematics view of one actuator: rod tip for an input percent, platform attachment
 * point and rod length.
 */
using System.Numerics;

namespace SimHub.Plugins.Motion.Geometry.G6Stewart.FK
{
    public interface IActuatorProxy
    {
        Vector3 GetRodTipWorld(float inputPercent);
        Vector3 GetPlatformAttachmentLocal();
        float GetRodLength();
    }
}
