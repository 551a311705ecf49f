using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Web.Controllers
{
    /// <summary>State of a motion device and its active profile, as the motion API sends it.</summary>
    public class ApiDeviceState
    {
        /// <summary>
        /// The device may be null. Every property then gives null or false, so the answer still
        /// serialises when there is no current device.
        /// </summary>
        public ApiDeviceState(MotionDevice device)
        {
            this.device = device;
        }

        private readonly MotionDevice device;

        public string MotionDeviceId => device?.DeviceId.ToString();
        public string State => device?.CurrentStateDisplay?.Text;
        public bool IsEnabled => device?.IsEnabled ?? false;
        public bool IsSuspended => device?.IsSuspended ?? false;
        public bool IsSafetyStopped => device?.IsSafetyStopped ?? false;
        public bool IsBusy => device?.IsBusy ?? false;
        public bool HopInActive => device?.HopInActive ?? false;
        public bool ForceOnline => device?.ForceOnline ?? false;
        public string ActiveProfileId => device?.CurrentProfile?.ProfileId.ToString();
        public string ActiveProfileName => device?.CurrentProfile?.Name;
    }
}
