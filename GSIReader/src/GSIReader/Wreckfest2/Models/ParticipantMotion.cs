using System.Runtime.InteropServices;


namespace GSIReader.Wreckfest2.Models
{
    /// <summary>
    /// Contains orientation and velocity information related to one participant.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ParticipantMotion
    {
        /// <summary>
        /// Contains 3D orientation (in roll/pitch/yaw angles) about a participant.
        /// </summary>
        public CarMotionOrientation orientation;

        /// <summary>
        /// Contains an object's velocity.
        /// </summary>
        public CarMotionVelocityEssential velocity;
    }
}
