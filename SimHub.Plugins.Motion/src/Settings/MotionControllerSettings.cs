/*
 * Holds the single IMotionOutput chosen for a controller.
 */
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion.Contracts;

namespace Simhub.Plugins.Motion.Settings
{
    public class MotionControllerSettings
    {
        public IMotionOutput Output { get; set; }
    }
}
