/*
 * Converts a car's world-space velocity into car-relative components by projecting it onto unit
 * right, forward and derived up axes built from the packet's integer direction vectors, returning
 * them as longitudinal, lateral and vertical velocity.
 */
using GameReaderCommon;
using GameReaderCommon.Feedback;
using System;
using System.Numerics;

namespace LorvoTro
{
    public class CarMotionDataHelper
    {
        public static LocalVelocity GetLocalVelocityFromCarMotionData(
                float m_worldVelocityX, float m_worldVelocityY, float m_worldVelocityZ,
                short m_worldForwardDirX, short m_worldForwardDirY, short m_worldForwardDirZ,
                short m_worldRightDirX, short m_worldRightDirY, short m_worldRightDirZ)
        {
            // Only the direction of these vectors matters because all three are normalized below;
            // an all-zero direction vector normalizes to NaN components, which then propagate into
            // every result.
            var right = new Vector3(m_worldRightDirX, m_worldRightDirY, m_worldRightDirZ);
            var forward = new Vector3(m_worldForwardDirX, m_worldForwardDirY, m_worldForwardDirZ);
            // The up axis is taken from the raw vectors and normalized afterwards; its sign
            // follows the operand order, right crossed with forward.
            var up = Vector3.Cross(right, forward);

            right = Vector3.Normalize(right);
            forward = Vector3.Normalize(forward);
            up = Vector3.Normalize(up);

            var worldVelocityVector = new Vector3(m_worldVelocityX, m_worldVelocityY, m_worldVelocityZ);

            // Each component is a dot product with a unit axis, e.g. velocity (10, 0, 0) with
            // right (32767, 0, 0) gives lateral 10.
            var lateral = Vector3.Dot(worldVelocityVector, right);
            var vertical = Vector3.Dot(worldVelocityVector, up);
            var longtudinal = Vector3.Dot(worldVelocityVector, forward);

            return new GameReaderCommon.Feedback.LocalVelocity(longtudinal, lateral, vertical);
        }
    }
}
