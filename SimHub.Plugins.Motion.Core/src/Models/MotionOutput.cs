/*
 * Pairs an output driver with its last known interface status.
 */
using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.Core.Models
{
    public class MotionOutput
    {
        public IMotionOutputInterface OutputDriver { get; set; }
        public InterfaceStatus InterfaceStatus { get; set; }
    }
}
