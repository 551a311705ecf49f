/*
 * Exposes a motion effects profile to the web API, paired with a device that is used only to tell
 * whether the profile can be activated.
 */
using Simhub.Plugins.Motion.Settings;

namespace SimHub.Plugins.Web.Controllers
{
    public class ApiMotionProfile
    {
        public ApiMotionProfile(MotionEffectsProfile profile, MotionDevice device)
        {
            this.profile = profile;
            this.device = device;
        }

        private MotionEffectsProfile profile;
        private readonly MotionDevice device;

        /// <summary>
        /// True only when this exact profile is in the device's AvailableProfiles, checked again on
        /// each read.
        /// </summary>
        public bool Activable => this.device.AvailableProfiles.Contains(profile);
        public string Name => profile.Name;
        public string DisplayName => profile.DisplayName;

        public string ProfileId => profile.ProfileId.ToString();

        public string GameFamily => profile.TargetGameFamily.ToString();

        /// <summary>
        /// Null when the profile has no game code; the game name below is likewise null when there
        /// is no supported game manager.
        /// </summary>
        public string ProfileGameCode => profile.GameCode?.ToString();

        public string ProfileGameName => profile.SupportedGameManager?.Name;
    }
}
