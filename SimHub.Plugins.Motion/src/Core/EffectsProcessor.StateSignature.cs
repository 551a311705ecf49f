using SimHub.Plugins.Motion.Models;
using Simhub.Plugins.Motion.Settings;
using SimHub.Plugins.Motion;

namespace SimHub.Plugins.Motion.Core
{
    internal partial class EffectsProcessor
    {
        /// <summary>
        /// The kind of the produced state: the device starts a transition when it changes (game running,
        /// paused, in the car, or another profile).
        /// </summary>
        private string GetStateSignature(ProfileSettings profileSettings, MotionInputDataSnapshot motionData, MotionDevice motionDevice)
        {
            return $"Effects/{motionDevice.CurrentProfile?.Name}/{motionData.GameConnected}/{motionData.GamePaused}/{motionData.InCar}";
        }
    }
}
