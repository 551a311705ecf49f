namespace SimHub.Plugins.Motion.MotionCompensation.OpenVR
{
    /// <summary>
    /// Motion compensation with a OpenVR headset (such as htc vive for exemple)
    /// </summary>
    public class OpenVRMotionCompensation : _6DofData.SixDofsMotionCompensation
    {
        /// <summary>
        /// The name is passed to the shared 6DoF base; the "Local\\" prefix puts it in the session
        /// namespace of Windows kernel objects.
        /// </summary>
        public OpenVRMotionCompensation() : base("Local\\SHOVRMotionRigPose")
        {
        }
    }
}
