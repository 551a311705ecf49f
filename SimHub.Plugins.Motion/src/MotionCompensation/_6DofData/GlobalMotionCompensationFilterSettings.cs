using SimHub.Plugins.Motion.Contracts;

namespace SimHub.Plugins.Motion.MotionCompensation._6DofData
{
    /// <summary>
    /// The compensation filters of a device: one set for all headset runtimes, or (with
    /// UseSeparateSettings) one for OpenXR and one for OpenVR, of which one is active at a time.
    /// </summary>
    public class GlobalMotionCompensationFilterSettings
    {
        private MCGuesserVal lastDetected = MCGuesserVal.None;

        public GlobalMotionCompensationFilterSettings()
        {
            GlobalSettings = new MotionCompensationFilterSettings(this, false);
            OpenXRSettings = new MotionCompensationFilterSettings(this, true);
            OpenVRSettings = new MotionCompensationFilterSettings(this, true);
            OpenXRSettings.IsActive = true;
        }

        public bool UseSeparateSettings { get; set; }

        public MotionCompensationFilterSettings GlobalSettings { get; }

        public MotionCompensationFilterSettings OpenXRSettings { get; }

        public MotionCompensationFilterSettings OpenVRSettings { get; }

        /// <summary>
        /// Activates the settings of a newly detected runtime; the same runtime detected again
        /// leaves the user's choice alone.
        /// </summary>
        public void SetCurrentMC(MCGuesserVal detected)
        {
            if (detected == lastDetected)
                return;
            lastDetected = detected;
            if (detected == MCGuesserVal.OpenXR)
                OpenXRSettings.IsActive = true;
            else if (detected == MCGuesserVal.OpenVR)
                OpenVRSettings.IsActive = true;
        }

        public void ResetDetection() => lastDetected = MCGuesserVal.None;

        internal void UpdateVisibilties(Simhub.Plugins.Motion.Settings.MotionDevice device)
        {
            GlobalSettings.UpdateVisibilties(device);
            OpenXRSettings.UpdateVisibilties(device);
            OpenVRSettings.UpdateVisibilties(device);
        }

        public void UpdateUIData(Simhub.Plugins.Motion.Settings.MotionDevice device)
        {
            GlobalSettings.UpdateUIData(device);
            OpenXRSettings.UpdateUIData(device);
            OpenVRSettings.UpdateUIData(device);
        }
    }

    /// <summary>
    /// Which headset runtime takes the compensation. No code describes how it is detected, so
    /// nothing is guessed: CurrentActive stays None and the active settings stay the user's.
    /// </summary>
    public class MCGuesser
    {
        public MCGuesserVal CurrentActive { get; private set; } = MCGuesserVal.None;

        public void Try(ITimeData timeData)
        {
        }
    }
}
